/*
 * Extension methods that resolve customization items against the schema model: finding
 * customizations and the items they inherit, the metaclass and stereotype behind a data item or
 * schema, which element and connection ids may be created or connected for a given id, and whether
 * one schema id derives from another. Most lookups first map an input that is a customization id
 * to the first entry of its CustomizationTarget list, or a custom diagram id to the Diagram
 * schema. They then read the creation, connection and inheritance dictionaries held by the
 * concrete CurrentService, so those steps add nothing when the service is another ICurrentService
 * implementation. The To and Is methods read the application-wide SingleApp.Instance().CurrentWork
 * rather than a passed service, and IsGeneralizationFrom stores its answers in
 * SchemaCache.Instance. Creation and connection queries end by dropping ids whose schema Origin
 * lies outside the range ProjectStructure returns for the current project perspective.
 */
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using System.Xml.Linq;

namespace MelveRel.AppFrame.Core.Extends
{
    /// <summary>
    /// Every member is static; the Try methods return their result through out parameters and
    /// report success through the returned bool.
    /// </summary>
    public static class CustomizationExtend
    {
        #region Try方法

        /// <summary>
        /// 尝试根据自定义SchemaId获取自定义项
        /// </summary>
        /// <param name="service"></param>
        /// <param name="schemaId"></param>
        /// <param name="customizationItem"></param>
        /// <returns></returns>
        public static bool TryGetCustomizationItem(this ICurrentService service, string schemaId, out CustomizationItem? customizationItem)
        {
            // List.Find returns the first customization whose Id equals schemaId, or null, so a
            // later duplicate Id is never returned; the bool only reports whether that result is
            // non-null.
            customizationItem = service.CustomizationMode.Customizations.Find(o => o.Id == schemaId);

            if (customizationItem != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 尝试获取自定义ID继承的自定义项List
        /// </summary>
        /// <param name="service"></param>
        /// <param name="customItems"></param>
        /// <param name="schemaId"></param>
        /// <returns></returns>
        public static bool TryGetInheritCustomizationItems(this ICurrentService service, string schemaId, out List<CustomizationItem> customItems)
        {
            // The list is always allocated, so callers get an empty list rather than null when
            // false is returned.
            customItems = new List<CustomizationItem>();

            // Only relations whose SourceId is schemaId and whose RelationType is exactly
            // "generalization" are followed, one level deep; the targets' own generalizations are
            // not visited.
            var realtions = service.CustomizationMode.Relations.FindAll(o => o.SourceId == schemaId && o.RelationType == "generalization");

            foreach (var relation in realtions)
            {
                // Relations whose TargetId has no matching customization are skipped, so the
                // result can be shorter than the relation count; true means at least one resolved.
                var inheritItem = service.CustomizationMode.Customizations.Find(o => o.Id == relation.TargetId);

                if (inheritItem != null)
                {
                    customItems.Add(inheritItem);
                }
            }

            return customItems.Count > 0;
        }

        /// <summary>
        /// 尝试根据目标语义获取自定义项
        /// </summary>
        /// <param name="service"></param>
        /// <param name="customizationTarget"></param>
        /// <param name="customizationItem"></param>
        /// <returns></returns>
        public static bool TryGetCustomizationItemBy(this ICurrentService service, string customizationTarget, out CustomizationItem? customizationItem)
        {
            // Matches on membership of customizationTarget in each item's CustomizationTarget
            // list, not on Id; when two customizations both target X, the earlier one in list
            // order is returned.
            customizationItem = service.CustomizationMode.Customizations.Find(o => o.CustomizationTarget.Contains(customizationTarget));

            if (customizationItem != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 根据IdOrTarget查询可创建的目标语义集合
        /// </summary>
        /// <param name="service"></param>
        /// <param name="IdOrTarget"></param>
        /// <param name="baseSchemaIds"></param>
        /// <returns></returns>
        public static bool TryGetCreatableCustomizationItems(this ICurrentService service, string IdOrTarget, out List<string> baseSchemaIds)
        {
            // Stays null when IdOrTarget is not a customization id, which leaves the relationship
            // branch below with nothing to add.
            CustomizationItem? customization;

            List<string> lst = new List<string>();

            string target = IdOrTarget;
            // A customization id is replaced by its first target, so an input C with targets [S1,
            // S2] is treated as S1; an input that is already a schema id passes through unchanged.
            if (service.TryGetCustomizationItem(IdOrTarget, out customization))
            {
                target = customization.CustomizationTarget[0];
            }

            //关系
            if (service.IsRelationShip(target))
            {
                // For relationship targets the result comes only from the customization's
                // SuggestedOwnedTypes, so a plain schema id that is a relationship contributes
                // nothing here.
                if (customization?.SuggestedOwnedTypes != null)
                {
                    lst.AddRange(customization.SuggestedOwnedTypes);
                }
            }
            else
            {
                // Non-relationship targets read the creation map of the concrete CurrentService;
                // any other service reaches the Comment step below with an empty list.
                if (service is CurrentService currentServ)
                {
                    if (currentServ.CreatedDic.ContainsKey(target))
                    {
                        // Ids registered for the target come first; the ids registered for each
                        // entry of its GeneralizationRelations set are appended after, but only
                        // when the target itself has a CreatedDic entry.
                        lst.AddRange(currentServ.CreatedDic[target]);

                        //添加父类的可创建SchemaID
                        if (currentServ.GeneralizationRelations.ContainsKey(target))
                        {
                            foreach (var item in currentServ.GeneralizationRelations[target])
                            {
                                if (currentServ.CreatedDic.ContainsKey(item))
                                {
                                    lst.AddRange(currentServ.CreatedDic[item]);
                                }
                            }
                        }
                    }
                }
            }

            //特殊处理过滤掉所有注解Schema
            var metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == target);
            // A target whose own schema has Standard origin also gets the Comment stereotype id,
            // whichever branch above ran.
            if (metaClass != null && metaClass.Origin == (int)SchemaOrigin.Standard)
            {
                lst.Add(ToStereotypeId("Comment"));
            }

            // Distinct keeps the first occurrence of each id in order, so the removal loop below
            // never meets the same id twice.
            lst = lst.Distinct().ToList();

            //获取可创建的下标集合
            List<int> customizationIndex = ProjectStructure.Instance().GetSchemaRange(service.ProjectMode.ProjectService.ProjectPerspective);

            //判断下标值对应的元素起源是否包含在可创建元素集合内
            for (int i = 0; i < lst.Count; i++)
            {
                // Ids with no schema entry are kept; only ids whose schema Origin is absent from
                // the perspective range are dropped.
                SchemaDataItem? schemaItem = service.SchemaMode.SchemaDatas.Find(o => o.Id == lst[i]);
                if (schemaItem != null)
                {
                    if (schemaItem is SchemaDataItem schemaDataItem)
                    {
                        if (!customizationIndex.Contains(schemaDataItem.Origin))
                        {
                            //包含则移除当前下标元素 同时倒退一次
                            lst.Remove(lst[i]);
                            // Stepping i back makes the next pass read the element that shifted
                            // into slot i: for [A, B, C] with B out of range, B is removed at i =
                            // 1, i drops to 0, the loop raises it to 1 and C is checked.
                            i--;
                        }
                    }
                }
            }

            if (lst.Count > 0)
            {
                baseSchemaIds = lst;
                return true;
            }
            else
            {
                // On failure the out list is null rather than empty, so callers must test the
                // return value before using it.
                baseSchemaIds = null;
                return false;
            }
        }

        /// <summary>
        /// 根据指定SchemaId获取可以作为CenterSchemaId里的Owner项
        /// </summary>
        /// <param name="service"></param>
        /// <param name="schemaId"></param>
        /// <param name="schemaIds"></param>
        public static bool TryGetPossibleOwners(this ICurrentService service, string schemaId, out List<string> schemaIds)
        {
            // Always allocated, so the out list is never null, even when false is returned.
            schemaIds = new List<string>();

            // Only a customization id yields results; a plain schema id returns false with an
            // empty list.
            if (service.TryGetCustomizationItem(schemaId, out CustomizationItem? item))
            {
                var target = item.CustomizationTarget[0];

                if (service is CurrentService currentServ)
                {
                    foreach (var kv in currentServ.CreatedDic)
                    {
                        // Inverts CreatedDic: every key whose list contains the customization's
                        // first target is a possible owner, e.g. with P mapped to [T] and Q to [T,
                        // U], target T yields [P, Q] in dictionary enumeration order.
                        if (kv.Value.Contains(target))
                        {
                            schemaIds.Add(kv.Key);
                        }
                    }
                }
            }

            return schemaIds.Count > 0;
        }

        /// <summary>
        /// 尝试获取实际元类和构造型
        /// </summary>
        /// <param name="service"></param>
        /// <param name="dataId"></param>
        /// <param name="customization"></param>
        /// <param name="metaClass"></param>
        /// <param name="stereotype"></param>
        /// <returns></returns>
        public static bool TryGetActualMetaClassAndStereotype(this ICurrentService service, string dataId, out string? customization, out string? metaClass, out string? stereotype)
        {
            // All three outputs start null so every exit path leaves them set; the result is false
            // only when all three end up null or empty.
            customization = null;
            metaClass = null;
            stereotype = null;

            if (service.TryGetDataItem(dataId, out DataItem? dataItem))
            {
                // The data item's SchemaId is looked up as a customization id; a match makes that
                // id the customization output.
                var customizationItem = service.CustomizationMode.Customizations.Find(o => o.Id == dataItem.SchemaId);

                if (customizationItem != null)
                {
                    customization = customizationItem.Id;

                    //获取构造型对应的语义
                    var graphTypeSchema = service.SchemaMode.SchemaDatas.FindAll(o => customizationItem.CustomizationTarget.Contains(o.Id));

                    // With exactly one target schema, a Standard-origin schema is itself the
                    // metaclass, while any other origin goes through
                    // TryGetInheritItemsOfStereotype, whose real metaclass id is used only when
                    // that call succeeds.
                    if (graphTypeSchema.Count == 1)
                    {
                        if (graphTypeSchema[0] is SchemaDataItem schemaDataItem)
                        {
                            if (schemaDataItem.Origin == (int)SchemaOrigin.Standard)
                            {
                                //没用到多继承
                                metaClass = graphTypeSchema[0].Id;
                            }
                            else
                            {
                                if (service.TryGetInheritItemsOfStereotype(graphTypeSchema[0].Id, out string? realMetaClass, out List<string>? stereotypeDelayItem))
                                {
                                    metaClass = realMetaClass;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With zero or several target schemas, the first one in SchemaDatas order
                        // that has an "extension" relation in SchemaRelations decides the
                        // metaclass; with zero the loop does nothing and metaClass stays null.
                        foreach (var item in graphTypeSchema)
                        {
                            //任取一个判断是由继承扩展关系的 如果存在则认为继承于此项
                            var extendRelation = service.SchemaMode.SchemaRelations.Find(o => o.SourceId == item.Id && o.RelationType == "extension");
                            if (extendRelation != null)
                            {
                                var exSchema = service.SchemaMode.SchemaDatas.Find(o => o.Id == extendRelation.TargetId);
                                // metaClass becomes null when the extension's target id has no
                                // schema entry, and the loop still stops here.
                                metaClass = exSchema?.Id;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //判断是否是自定义图
                    if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out MetaDiagram? customDiagram))
                    {
                        // A custom diagram uses its own id as the customization and the id of the
                        // schema named "Diagram" as its metaclass; when neither a customization
                        // nor a diagram matches, metaClass stays null.
                        customization = customDiagram.Id;

                        metaClass = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Name == "Diagram")?.Id;
                    }
                }

                // The stereotype output is the Value of the data property with this fixed
                // SchemaId, read whether or not a customization or diagram matched.
                var stereotypeProperty = dataItem.DataProperties.Find(o => o.SchemaId == "681aa9f0-1d88-485e-a7d8-2b6d52e82519");
                if (stereotypeProperty != null)
                {
                    stereotype = stereotypeProperty.Value;
                }
            }

            // Three fixed metaclass ids are refined into more specific ones depending on which
            // properties the data item carries; for this first id the checks run in the order
            // written, the first present property wins, and an item with none of them still
            // receives the final replacement id.
            if (metaClass == "5345d44a-d1b2-f76c-e14a-3181d1720f73") //Transition 转换
            {
                if (dataItem.DataProperties.Exists(o => o.SchemaId == "59b53819-04eb-9db2-39bb-92393d13d886")) //MelveRel.BusinessProcess.MetaModel/Guard
                {
                    metaClass = "7b0e83dc-af53-ab10-65ea-8cdf7b1f9163"; //此转换是MelveRel.BusinessProcess.MetaModel/ConditionTransition
                }
                else if (dataItem.DataProperties.Exists(o => o.SchemaId == "b9eaac7e-3526-88b4-d359-e2cc72ebe4f6")) //MelveRel.BusinessProcess.MetaModel/ExceptionPath
                {
                    metaClass = "2404a7b3-4b07-e2c9-b443-23f56bf38524"; //此转换是MelveRel.BusinessProcess.MetaModel/ExceptionPathTransition
                }
                else if (dataItem.DataProperties.Exists(o => o.SchemaId == "8e73538a-2402-f00d-b9a1-c3113d34ef8d")) //MelveRel.BusinessProcess.MetaModel/ExceptionPathSelfDefine
                {
                    metaClass = "a5c1025c-38df-28da-1e76-d45bf2d8145a"; //此转换是MelveRel.BusinessProcess.MetaModel/ExceptionPathSelfDefineTransition
                }
                else
                {
                    metaClass = "5df9e334-74bf-9e9b-b5ff-84e40fb80739"; //此转换是MelveRel.BusinessProcess.MetaModel/OrdinaryTransition
                }
            }
            else if (metaClass == "3aa996e3-13fc-02c9-ab49-9b7f23bcdd3d") //Activity 活动
            {
                // Here the replacement happens only when the property is present; otherwise the
                // resolved metaclass is kept.
                if (dataItem.DataProperties.Exists(o => o.SchemaId == "7cd7aa9a-70a4-3b67-372c-8b782bb0f494")) //MelveRel.BusinessProcess.MetaModel/ActivityIsCompensable
                {
                    metaClass = "649dc24a-a517-bbe0-1d68-d0c0d3075314"; //此转换是MelveRel.BusinessProcess.MetaModel/RightThreeSideActivity
                }
            }
            else if (metaClass == "d4f5f7a6-149a-785d-6d42-5c10ce2350fe") //Collaboration 协作
            {
                // Both properties must be present; either one alone leaves the metaclass
                // unchanged.
                if (dataItem.DataProperties.Exists(o => o.SchemaId == "3fb617b1-a6f1-28db-59b9-389c069dd46e") //MelveRel.BusinessProcess.MetaModel/ConnectionObject
                   && dataItem.DataProperties.Exists(o => o.SchemaId == "71361207-7b9c-edc7-412e-d14d99b3e15a")) //MelveRel.BusinessProcess.MetaModel/ConnectionPoint
                {
                    metaClass = "bb8c924d-0096-1a94-5d26-8a7648558140"; //此转换是MelveRel.BusinessProcess.MetaModel/Connect
                }
            }

            // Any one non-empty output is enough for true, so a stereotype found without a
            // metaclass still counts as success.
            if (string.IsNullOrEmpty(customization) && string.IsNullOrEmpty(stereotype) && string.IsNullOrEmpty(metaClass))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// 尝试获取自定义SchemaId 对应的实际元类和构造型
        /// </summary>
        /// <param name="service"></param>
        /// <param name="schemaId"></param>
        /// <param name="metaClass"></param>
        /// <param name="stereotype"></param>
        /// <returns></returns>
        public static bool TryGetInherentMetaClassAndStereotype(this ICurrentService service, string schemaId, out SchemaDataItem? metaClass, out SchemaDataItem[]? stereotype)
        {
            // Starts from a customization or custom diagram id rather than a data item, and
            // returns SchemaDataItem objects rather than ids, with stereotype schemas gathered
            // into an array.
            metaClass = null;
            stereotype = null;

            var customizationItem = service.CustomizationMode.Customizations.Find(o => o.Id == schemaId);

            if (customizationItem != null)
            {
                //获取构造型对应的语义
                var graphTypeSchema = service.SchemaMode.SchemaDatas.FindAll(o => customizationItem.CustomizationTarget.Contains(o.Id));

                if (graphTypeSchema.Count == 1)
                {

                    if (graphTypeSchema[0] is SchemaDataItem schemaDataItem)
                    {
                        // A Standard-origin single target sets only the metaclass; the stereotype
                        // output stays null.
                        if (schemaDataItem.Origin == (int)SchemaOrigin.Standard)
                        {
                            //没用到多继承
                            metaClass = graphTypeSchema[0];
                        }
                        else
                        {
                            // For a non-Standard single target both outputs are set only when
                            // TryGetInheritItemsOfStereotype succeeds; otherwise both stay null
                            // and the method returns false.
                            if (service.TryGetInheritItemsOfStereotype(graphTypeSchema[0].Id, out string? realMetaClass, out List<string>? stereotypeDelayItem))
                            {
                                //统一构造型
                                stereotype = graphTypeSchema.ToArray();

                                //过滤精准构造型
                                if (schemaId == "c2f119d0-61e6-d762-7671-613398603883") //Role
                                {
                                    // For the one fixed customization id tested above, the
                                    // metaclass id from the inheritance lookup is replaced by a
                                    // fixed id before being resolved to a schema.
                                    realMetaClass = "8b6c42a2-15bb-7d0e-28ed-fab70ba68ae5"; //此构造型是继承的MelveRel.BusinessProcess.MetaModel/Role中的MelveRel.BusinessProcess.MetaModel/Organization
                                }

                                // Find yields null when the id has no schema entry, leaving the
                                // stereotype array alone to make the result true.
                                metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == realMetaClass);
                            }
                        }
                    }
                }
                else
                {
                    // With zero or several target schemas all of them are reported as stereotypes;
                    // an empty target list gives an empty array, and with no metaclass found the
                    // method returns false.
                    stereotype = graphTypeSchema.ToArray();

                    foreach (var item in graphTypeSchema)
                    {
                        //任取一个判断是由继承扩展关系的 如果存在则认为继承于此项
                        var extendRelation = service.SchemaMode.SchemaRelations.Find(o => o.SourceId == item.Id && o.RelationType == "extension");
                        if (extendRelation != null)
                        {
                            // The metaclass is the schema at the target of the first "extension"
                            // relation found; it is null when that target id has no schema entry.
                            metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == extendRelation.TargetId);
                            break;
                        }
                    }
                }
            }
            else
            {
                //判断是否是自定义图
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(schemaId, out MetaDiagram? customDiagram))
                {
                    // A custom diagram's metaclass is the schema named "Diagram", looked up by
                    // name; it is null if no schema has that name.
                    metaClass = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Name == "Diagram");

                    // Only stereotype ids found in SchemaDatas are kept; unresolved ids are
                    // dropped, so the array can be empty while the diagram lists stereotypes.
                    if (customDiagram.Stereotypes != null)
                    {
                        var list = new List<SchemaDataItem>();

                        foreach (var item in customDiagram.Stereotypes)
                        {
                            var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == item);

                            if (schemaData != null)
                            {
                                list.Add(schemaData);
                            }
                        }

                        stereotype = list.ToArray();
                    }
                }
            }

            // False only when there is neither a metaclass nor a non-empty stereotype array.
            if ((stereotype == null || stereotype?.Length == 0) && metaClass == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 查询指定IclCode或Schema 入度为1的连接关系IclCode或Schema
        /// </summary>    
        /// <param name="service"></param>
        /// <param name="idOrTarget"></param>
        /// <param name="schemaIds"></param>
        /// <returns></returns>        
        public static bool TryGetIncomingRelationsBy(this ICurrentService service, string idOrTarget, out string[]? schemaIds)
        {
            List<string> lst = new List<string>();

            var target = idOrTarget;
            // A customization id is reduced to its first target, and a custom diagram id is
            // replaced by the stereotype id for "Diagram"; any other input is used as given.
            if (service.TryGetCustomizationItem(idOrTarget, out CustomizationItem? customization))
            {
                target = customization.CustomizationTarget[0];
            }
            else if (service.TryGetCustomDiagram(idOrTarget, out MetaDiagram? diagram))
            {
                target = ToStereotypeId("Diagram");
            }

            if (service is CurrentService currentServ)
            {
                // Each ConnectTargetDic key comes with a list of ids accepted at the target end;
                // the key qualifies when the target's GeneralizationRelations set contains any of
                // them, and the break stops after the first hit, so each key is added at most
                // once.
                foreach (var kv in currentServ.ConnectTargetDic)
                {
                    foreach (var val in kv.Value)
                    {
                        //可创建连接关系的目标集合是否包含或继承于当前需求项
                        if (currentServ.GeneralizationRelations.ContainsKey(target))
                        {
                            if (currentServ.GeneralizationRelations[target].Contains(val))
                            {
                                lst.Add(kv.Key);
                                break;
                            }
                        }
                    }
                }
            }

            lst.Distinct();

            //获取可创建的下标集合
            List<int> customizationIndex = ProjectStructure.Instance().GetSchemaRange(service.ProjectMode.ProjectService.ProjectPerspective);

            //判断下标值对应的元素起源是否包含在可创建元素集合内
            for (int i = 0; i < lst.Count; i++)
            {
                // Same perspective filter as in TryGetCreatableCustomizationItems: ids without a
                // schema entry are kept, ids whose Origin is outside the range are removed.
                var schemaItem = service.SchemaMode.SchemaDatas.Find(o => o.Id == lst[i]);
                if (schemaItem != null)
                {
                    if (schemaItem is SchemaDataItem schemaDataItem)
                    {
                        if (!customizationIndex.Contains(schemaDataItem.Origin))
                        {
                            //包含则移除当前下标元素 同时倒退一次
                            lst.Remove(lst[i]);
                            // Stepping back re-reads the slot the removal shifted into, so the
                            // element after a removed one is not skipped.
                            i--;
                        }
                    }
                }
            }

            if (lst.Count > 0)
            {
                schemaIds = lst.ToArray();
                return true;
            }
            else
            {
                // On failure the out array is null, not empty.
                schemaIds = null;
                return false;
            }
        }

        /// <summary>
        /// 查询指定IclCode或Schema 出度为1的连接关系IclCode或Schema
        /// </summary>        
        /// <param name="service"></param>
        /// <param name="idOrTarget"></param>
        /// <param name="schemaIds"></param>
        /// <returns></returns>
        public static bool TryGetOutgoingRelationsBy(this ICurrentService service, string idOrTarget, out string[]? schemaIds)
        {
            List<string> lst = new List<string>();

            var target = idOrTarget;
            // Resolves the input exactly as TryGetIncomingRelationsBy does, so both queries
            // compare against the same target id.
            if (service.TryGetCustomizationItem(idOrTarget, out CustomizationItem? customization))
            {
                target = customization.CustomizationTarget[0];
            }
            else if (service.TryGetCustomDiagram(idOrTarget, out MetaDiagram? diagram))
            {
                target = ToStereotypeId("Diagram");
            }

            if (service is CurrentService currentServ)
            {
                // Mirrors the incoming query but scans ConnectSourceDic, whose lists hold the ids
                // accepted at the source end of each key.
                foreach (var kv in currentServ.ConnectSourceDic)
                {
                    foreach (var val in kv.Value)
                    {
                        //可创建连接关系的源集合是否包含或继承于当前需求项
                        if (currentServ.GeneralizationRelations.ContainsKey(target))
                        {
                            if (currentServ.GeneralizationRelations[target].Contains(val))
                            {
                                lst.Add(kv.Key);
                                // The break stops scanning this key's list after the first match,
                                // so a key is added at most once however many of its ids match.
                                break;
                            }
                        }
                    }
                }
            }

            lst.Distinct();

            //获取可创建的下标集合
            List<int> customizationIndex = ProjectStructure.Instance().GetSchemaRange(service.ProjectMode.ProjectService.ProjectPerspective);

            //判断下标值对应的元素起源是否包含在可创建元素集合内
            for (int i = 0; i < lst.Count; i++)
            {
                // Ids whose schema Origin is outside the perspective range are removed; ids with
                // no schema entry are kept.
                var schemaItem = service.SchemaMode.SchemaDatas.Find(o => o.Id == lst[i]);
                if (schemaItem != null)
                {
                    if (schemaItem is SchemaDataItem schemaDataItem)
                    {
                        if (!customizationIndex.Contains(schemaDataItem.Origin))
                        {
                            //包含则移除当前下标元素 同时倒退一次
                            lst.Remove(lst[i]);
                            // Stepping back keeps the element that shifted into slot i from being
                            // skipped.
                            i--;
                        }
                    }
                }
            }

            if (lst.Count > 0)
            {
                schemaIds = lst.ToArray();
                return true;
            }
            else
            {
                // On failure the out array is null, not empty.
                schemaIds = null;
                return false;
            }
        }

        /// <summary>
        /// 尝试查询关键字
        /// </summary>
        /// <param name="service"></param>
        /// <param name="stereotype"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static bool TryGetKeyword(this ICurrentService service, DataItem stereotype, out string keyword)
        {
            // Starts empty, so a missing customization or an empty Keyword both yield false.
            keyword = string.Empty;

            //查询自定义                        
            CustomizationItem? customizationItem = service.CustomizationMode.Customizations
                .Find(o => o.CustomizationTarget.Contains(stereotype.Id));

            // The customization is found by membership of the stereotype data item's Id in
            // CustomizationTarget, not by Id; the first match in list order supplies the keyword.
            if (customizationItem != null)
            {
                keyword = customizationItem.Keyword;
            }

            // True only when a non-empty keyword was found.
            return !string.IsNullOrEmpty(keyword);
        }
        #endregion

        #region Is方法

        /// <summary>
        /// Resolves the id's metaclass through TryGetInherentMetaClassAndStereotype on the current
        /// work, then tests inheritance from the Package schema.
        /// </summary>
        internal static bool IsBusiness(this string schemaId)
        {
            if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(schemaId, out SchemaDataItem? schemaDataItem, out SchemaDataItem[]? schemaDataItems))
            {
                // A stereotype-only result, with no metaclass, returns false; Package is resolved
                // by name through ToSchemaId, which may yield a customization id that
                // IsGeneralizationFrom then reduces to its first target.
                if (schemaDataItem != null && schemaDataItem.Id.IsGeneralizationFrom(ToSchemaId("Package")))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region To方法

        /// <summary>
        /// 转换为目标语义Id
        /// </summary>
        /// <param name="metaClassConst"></param>
        /// <param name="schemaOrigin"></param>
        /// <returns></returns>
        public static string ToSchemaId(this string metaClassConst, SchemaOrigin schemaOrigin = SchemaOrigin.Standard)
        {
            // Candidates are every schema whose Name equals the given string; with none, the
            // method returns an empty string.
            var schemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.FindAll(o => o.Name == metaClassConst);
            if (schemaDatas.Count > 0)
            {
                SchemaDataItem? schemaDatasItem = null;
                // For Standard, a customization targeting any candidate wins, taking the first
                // candidate in SchemaDatas order that has one; otherwise a Standard-origin
                // candidate whose MarkId is not "Standard" is preferred, falling back to the first
                // candidate.
                if (schemaOrigin == SchemaOrigin.Standard)
                {
                    //获取自定义语义Id
                    foreach (var item in schemaDatas)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(item.Id, out CustomizationItem? customizationItem))
                        {
                            return customizationItem.Id;
                        }
                    }

                    schemaDatasItem = schemaDatas.Find(o => o.Origin == (int)schemaOrigin && o.MarkId != "Standard");

                    if (schemaDatasItem == null)
                    {
                        schemaDatasItem = schemaDatas[0];
                    }
                }
                else
                {
                    // For other origins the first candidate with that Origin is taken, falling
                    // back to the first candidate when none matches.
                    schemaDatasItem = schemaDatas.Find(o => o.Origin == (int)schemaOrigin);

                    if (schemaDatasItem == null)
                    {
                        schemaDatasItem = schemaDatas[0];
                    }
                }

                if (schemaDatasItem != null)
                {
                    // A customization targeting the chosen schema takes precedence, so the
                    // returned id can be a customization id rather than a schema id.
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaDatasItem.Id, out CustomizationItem? customizationItem))
                    {
                        return customizationItem.Id;
                    }

                    return schemaDatasItem.Id;
                }

            }

            return string.Empty;
        }

        /// <summary>
        /// 转换为目标语义参数Id
        /// </summary>
        /// <param name="metaClassConst"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public static string ToStereotypeId(this string metaClassConst, SchemaOrigin origin = SchemaOrigin.Standard)
        {
            // Looks schemas up by Name; the number of matches selects one of three strategies
            // below.
            var schemaDatas = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.FindAll(o => o.Name == metaClassConst);
            if (schemaDatas.Count == 0)
            {
                // With no schema of that name, falls back to data items of the Stereotype schema
                // whose Value equals the name and returns the first one's data item id, or an
                // empty string.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { ToSchemaId("Stereotype") }, out List<DataItem>? dataItems, false))
                {
                    DataItem? dataItem = dataItems.Find(o => o.Value == metaClassConst);
                    if (dataItem != null)
                    {
                        return dataItem.Id;
                    }
                }

                return string.Empty;
            }
            else if (schemaDatas.Count > 1)
            {
                // With several schemas of that name, the first whose Origin equals the requested
                // origin is returned at once.
                string s = string.Empty;

                foreach (var item in schemaDatas)
                {
                    if (item is SchemaDataItem schemaDataItem)
                    {
                        if (schemaDataItem.Origin == (int)origin)
                        {
                            //判断是否有重名的Schema，如果指定了Gen，则返回指定Origin的Schema
                            return item.Id;
                        }

                        //判断有重名的优先级是否服从继承关系，如果是则返回继承的Schema【先逻辑，再筛选Origin】
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaDataItem.Id, out CustomizationItem? _))
                        {
                            // s is overwritten on each hit, so when no origin matches, the last
                            // candidate that some customization targets is returned; with no such
                            // candidate the result is an empty string.
                            s = item.Id;
                        }
                    }
                }

                return s;
            }
            else
            {
                //优先选择扩展Origin
                if (origin == SchemaOrigin.Std)
                {
                    // With a single match, the Std origin prefers a Stereotype data item of the
                    // same Value but a different id over the schema itself; other origins return
                    // the schema id directly.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { ToSchemaId("Stereotype") }, out List<DataItem>? dataItems, false))
                    {
                        DataItem? dataItem = dataItems.Find(o => o.Value == metaClassConst && o.Id != schemaDatas[0].Id);
                        if (dataItem != null)
                        {
                            return dataItem.Id;
                        }
                    }
                }

                return schemaDatas[0].Id;
            }
        }

        #endregion


        #region 逻辑方法

        /// <summary>
        ///  是否从指定的目标Id派生
        /// </summary>
        /// <param name="sourceSchemaId"></param>
        /// <param name="targetSchemaId"></param>
        /// <param name="isSpecial"></param>
        /// <param name="isFirstMetaClass"></param>
        public static bool IsGeneralizationFrom(this string sourceSchemaId, string targetSchemaId, bool isSpecial = false, bool isFirstMetaClass = false)
        {
            // Answers are cached under the concatenation of the two ids as passed, together with
            // both flags, before any diagram or customization mapping below changes them.
            if (SchemaCache.Instance.TryGetVerifyResult(sourceSchemaId + targetSchemaId, isSpecial, isFirstMetaClass, out bool result))
            {
                return result;

            }

            var sourceId = sourceSchemaId;
            var targetId = targetSchemaId;

            // flag starts false, so any branch that finds no match yields false; identical ids
            // return true on the next line without touching the cache.
            bool flag = false;

            //如果相同直接通过
            if (sourceId == targetId) return true;

            //验证是否是自定义图
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(sourceId, out MetaDiagram? diagram))
            {
                // A custom diagram id on either side is compared as the Diagram schema id.
                sourceId = ToSchemaId("Diagram");
            }

            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(targetId, out MetaDiagram? diagram1))
            {
                targetId = ToSchemaId("Diagram");
            }

            //如果是自定义则 赋值验证目标
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(targetSchemaId, out CustomizationItem? customizationItem))
            {
                // A customization target is reduced to its first CustomizationTarget entry; the
                // test uses the original targetSchemaId, so it overrides the diagram mapping
                // above.
                targetId = customizationItem.CustomizationTarget[0];
            }
            //目标以元类名给出（IsGeneralizationFrom("ObjectFlow")）时，取该名称的元类
            else if (targetId == targetSchemaId && ToSchemaId(targetSchemaId) is { Length: > 0 } namedId)
            {
                // Taken only when the target was not remapped and a schema named by the target
                // string exists; a customization id returned by ToSchemaId is reduced to its first
                // target, e.g. "ObjectFlow" becomes that schema's id or the first target of the
                // customization pointing at it.
                targetId = SingleApp.Instance().CurrentWork.TryGetCustomizationItem(namedId, out customizationItem) ? customizationItem.CustomizationTarget[0] : namedId;
            }

            // With isSpecial, no inheritance is walked: when the source has stereotypes only the
            // first one is compared with the target, otherwise its metaclass.
            if (isSpecial)
            {
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(sourceId, out SchemaDataItem? metaClassDataItem, out SchemaDataItem[]? stereotypeDataItems))
                {
                    //需求是图元，直接匹配第一个元类型
                    //需求是连接，直接匹配第一个构造型                    
                    if (stereotypeDataItems != null && stereotypeDataItems.Length > 0)
                    {
                        if (targetId == stereotypeDataItems[0].Id)
                        {
                            flag = true;
                        }
                    }
                    else if (targetId == metaClassDataItem.Id)
                    {
                        flag = true;
                    }
                }
            }
            else if (isFirstMetaClass)
            {
                //需求是图元，直接匹配第一个元类型                
                if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(sourceId, out SchemaDataItem? metaClassDataItem, out SchemaDataItem[]? stereotypeDataItems))
                {
                    // With isFirstMetaClass only an exact match of the resolved metaclass counts;
                    // stereotypes are ignored.
                    if (metaClassDataItem != null && targetId == metaClassDataItem.Id)
                    {
                        flag = true;
                    }
                }
            }
            else
            {
                //Role是个特殊情况
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(sourceId, out CustomizationItem? sourceCustomizationItem))
                {
                    // This fixed pair of source and target ids counts as derived, and the
                    // inheritance check below can only add to that.
                    if (sourceCustomizationItem.Id == "c2f119d0-61e6-d762-7671-613398603883" && targetId == "8b6c42a2-15bb-7d0e-28ed-fab70ba68ae5")
                    {
                        flag = true;
                    }

                    //Schema对象的IclCode是多值的 其中一个满足关系成立即可
                    foreach (var item in sourceCustomizationItem.CustomizationTarget)
                    {
                        if (SingleApp.Instance().CurrentWork is CurrentService currentServ)
                        {
                            // GeneralizationRelations maps an id to the set of ids it derives
                            // from; the target appearing in the set of any one customization
                            // target is enough.
                            if (currentServ.GeneralizationRelations.TryGetValue(item, out HashSet<string> list))
                            {
                                if (list.Contains(targetId))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (SingleApp.Instance().CurrentWork is CurrentService currentServ)
                    {
                        // For a plain source id the answer is whether its set holds the target; a
                        // source with no entry leaves flag false.
                        if (currentServ.GeneralizationRelations.TryGetValue(sourceId, out HashSet<string> list))
                        {
                            if (list.Contains(targetId))
                            {
                                flag = true;
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                    }
                }
            }

            // Both true and false results are cached, keyed by the ids as passed and by both
            // flags, so a later identical call returns at the top.
            SchemaCache.Instance.Add(sourceSchemaId + targetSchemaId, flag, isSpecial, isFirstMetaClass);

            return flag;
        }

        /// <summary>
        ///  是否从指定的目标集合中某项派生
        /// </summary>
        /// <param name="sourceSchemaId"></param>
        /// <param name="targetSchemaIds"></param>
        public static bool IsGeneralizationFroms(this string sourceSchemaId, List<string> targetSchemaIds)
        {
            // Unlike IsGeneralizationFrom there is no cache and no equality shortcut: a source
            // counts as derived from a listed id only if its own GeneralizationRelations set
            // contains that id, or through the fixed pair tested below.
            var sourceId = sourceSchemaId;

            List<string> newTargetSchemas = new List<string>();

            //验证是否是自定义图
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(sourceId, out MetaDiagram? diagram))
            {
                sourceId = ToSchemaId("Diagram");
            }

            // Targets are normalised before comparison: a custom diagram becomes the Diagram
            // schema id, a customization becomes its first target, any other id stays as given.
            foreach (var item in targetSchemaIds)
            {
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item, out MetaDiagram? diagram1))
                {
                    newTargetSchemas.Add(ToSchemaId("Diagram"));
                }
                else if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(item, out CustomizationItem? customizationItem))
                {
                    newTargetSchemas.Add(customizationItem.CustomizationTarget[0]);
                }
                else
                {
                    newTargetSchemas.Add(item);
                }
            }

            //是否存在自定义
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(sourceId, out CustomizationItem? customizationItem1))
            {
                // This fixed customization id counts as derived whenever the fixed target id is
                // among the normalised targets.
                if (customizationItem1.Id == "c2f119d0-61e6-d762-7671-613398603883"
                    && newTargetSchemas.Contains("8b6c42a2-15bb-7d0e-28ed-fab70ba68ae5"))
                {
                    return true;
                }

                //Schema对象的IclCode是多值的 其中一个满足关系成立即可
                foreach (var item in customizationItem1.CustomizationTarget)
                {
                    if (SingleApp.Instance().CurrentWork is CurrentService currentServ)
                    {
                        // True as soon as any customization target's ancestor set shares an id
                        // with the normalised targets; targets with no entry are skipped.
                        if (currentServ.GeneralizationRelations.TryGetValue(item, out HashSet<string> list))
                        {
                            if (list.Any(o => newTargetSchemas.Contains(o)))
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            else
            {
                if (SingleApp.Instance().CurrentWork is CurrentService currentServ)
                {
                    // A plain source id is checked against its own ancestor set; with no entry the
                    // final return gives false.
                    if (currentServ.GeneralizationRelations.TryGetValue(sourceId, out HashSet<string> list))
                    {
                        if (list.Any(o => newTargetSchemas.Contains(o)))
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// generalization是否存在指定的具有继承关系的SchemaId
        /// </summary>
        /// <param name="service"></param>
        /// <param name="sourceId"></param>
        /// <param name="targetId"></param>
        public static bool IsExistGeneralization(this ICurrentService service, string sourceId, string targetId)
        {
            // True only when TryGetInheritSchemaDataByGeneralization succeeds for sourceId and its
            // list holds targetId exactly.
            if (SingleApp.Instance().CurrentWork.TryGetInheritSchemaDataByGeneralization(sourceId, out List<string> targetIds))
            {
                if (targetIds.Contains(targetId))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region 固定Id（值与在用的单选视图模型所比较的相同）

        /// <summary>工程根的OwnerId</summary>
        public static string ProjectLevelId => AppConsts.ProjectKind;
        /// <summary>SysML库资源的Key</summary>
        public static string SysMLLibraryId => "bc901283-8ccb-478f-9f47-e2717f93b7f2";
        /// <summary>
        /// Each of these properties returns the same fixed literal on every read; none of them is
        /// looked up in the schema model.
        /// </summary>
        public static string DataLibraryId => "4faa68f0-e1bc-d6af-150a-13ac95171309";
        public static string ValuePackageId => "ec7594f4-5441-c9d0-9f71-a305c0ba275c";
        public static string DataTypeLibraryId => "991a286f-3462-5d5c-400c-218e7883355f";
        public static string EnumerationLibraryId => "27e738ab-0776-19a3-8377-1049e3132697";
        public static string UpdateableContainerId => "abe1798f-1634-2449-db2e-1a9237efa33d";

        #endregion
    }
}
