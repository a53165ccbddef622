/*
 * Extension methods over ICurrentService and BusinessModel that create, look up, re-parent, order
 * and delete a project's data items, packages, map sets, visual elements and relations, and that
 * apply or remove stereotypes on a data item. Lookups usually scan the current project's
 * ProjectBusiness packages first, then referenced projects and auxiliary resources; the order
 * differs per method, and packages outside the current project are read through DataCacheService
 * index dictionaries. Mutating methods change the package dictionaries in place, then invoke the
 * matching SingleApp callback, and many then run ModelValidationService on the touched items;
 * several removal methods also post an EventService notification. Applied stereotypes live in the
 * metatype property as a ';'-joined list of ids, which the stereotype methods rewrite together
 * with the item's SchemaId.
 */
using MelveRel.AppFrame.Core.DataBuild;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Serilog;

namespace MelveRel.AppFrame.Core.Extends;

/// <summary>
/// Holds no state of its own: everything is read from the passed service, from
/// SingleApp.Instance().CurrentWork, or from DataCacheService. Several methods take the service
/// argument but read some data from SingleApp.Instance().CurrentWork, so their results hang
/// together only when the passed service is that current work. Public overloads on ICurrentService
/// usually loop over packages and delegate to a BusinessModel overload that does the per-package
/// work.
/// </summary>
public static class DataExtends {

    /// <summary>
    /// Resolves schemaId first against the current work's customizations and then against its
    /// custom diagrams, and returns null when schemaId is empty or neither lookup matches. A
    /// resolved item gets a new GUID (or newId), the next sort index, an empty Value, Normal state
    /// and an empty property list, and is then filled by three builders. The item is not stored in
    /// any package; the caller adds it, for example through AddNew(pkgId, DataItem).
    /// </summary>
    public static DataItem CreateInstance(this ICurrentService service, string schemaId, string ownerId = null, string newId = null) {
        // 参数检查
        DataItem dataItem = null;
        if (!string.IsNullOrEmpty(schemaId)) {
            string schemaIdw = string.Empty;
            // Customizations are read from SingleApp.Instance().CurrentWork, not from the service
            // argument, so the service only matters for other calls further down.
            CustomizationItem custom = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == schemaId);
            if (custom != null) {
                schemaIdw = custom.Id;
            }
            else {
                // Only reached when no customization has exactly this id; a custom diagram id
                // found here becomes the schema id instead.
                if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, schemaId,out var diagram)) {
                    schemaIdw = diagram.Id;
                }
            }
            // schemaIdw stays empty when both lookups fail, which leaves dataItem null and skips
            // index allocation, so a failed call does not advance the project seed.
            if (!string.IsNullOrEmpty(schemaIdw)) {
                // Every successful creation takes one value from the project seed; for example a
                // seed of 41 gives this item SortIndex 42 and leaves the seed at 42. With no
                // ProjectMode the index is 0 and the seed is untouched.
                TryGetIncrementIndex(SingleApp.Instance().CurrentWork,out int sortIndex);
                dataItem = new DataItem() {
                    Id = Guid.NewGuid().ToString(),
                    SchemaId = schemaIdw,
                    OwnerId = ownerId,
                    Value = "",
                    SortIndex = sortIndex,
                    State = (int)DataItemState.Normal,
                    DataProperties = new(),
                };
                // newId replaces the generated GUID after construction, so callers can recreate an
                // item under a known id; the sort index is still freshly allocated.
                if(!string.IsNullOrEmpty(newId)) {
                    dataItem.Id = newId;
                }
                // The builders run in a fixed order (metaclass, then stereotype, then extended
                // model) and take the item by ref, so each may replace the reference that later
                // steps and the return value see.
                MetaclassBuilder.Instance().Assemble(ref dataItem);
                StereotypeBuilder.Instance().Assemble(ref dataItem);
                ExtendedModelBuilder.Instance().Assemble(ref dataItem);
            }
        }
        return dataItem;
    }

    /// <summary>
    /// 创建新的包
    /// </summary>
    /// <param name="service"></param>
    /// <param name="model"></param>
    public static void AddNew(this ICurrentService service, BusinessModel model) {
        // Stores a package under its Id, replacing any package already held under that key;
        // nothing is stored, and no callback fires, when ProjectMode or the model is null or the
        // Id is empty. Packages are kept in one flat dictionary, so nesting is expressed only
        // through OwnerId.
        if (service.ProjectMode != null) {
            if (model != null) {
                if (!string.IsNullOrEmpty(model.Id)) {
                    service.ProjectMode.ProjectBusiness[model.Id] = model;
                    // 【触发】
                    SingleApp.RefreshAddDataItemAction?.Invoke(model);
                }
            }
        }
    }

    /// <summary>
    /// 创建新的映射集
    /// </summary>
    /// <param name="service"></param>
    /// <param name="pkgId"></param>
    /// <param name="model"></param>
    public static void AddNew(this ICurrentService service, string pkgId, MapSetModel model) {
        // The map set goes into the package whose key is pkgId and replaces any map set with the
        // same Id there; if pkgId is empty or not a package key, nothing is stored and no callback
        // fires. Unlike the DataItem overload, no validation runs afterwards.
        if (model != null) {
            if (!string.IsNullOrEmpty(pkgId)) {
                if (service.ProjectMode.ProjectBusiness.TryGetValue(pkgId, out var businessModel)) {
                    businessModel.MapModels[model.Id] = model;
                    // 【触发】
                    SingleApp.RefreshAddDataItemAction?.Invoke(model);
                }
            }
        }
    }

    /// <summary>
    /// 创建新的数据项
    /// </summary>
    /// <param name="service"></param>
    /// <param name="pkgId"></param>
    /// <param name="row"></param>
    public static void AddNew(this ICurrentService service, string pkgId, DataItem row) {
        // The row is stored only when pkgId names an existing package; a row with the same Id is
        // replaced, and the add callback fires before validation so listeners see the item in
        // place first.
        if (row != null) {
            if (!string.IsNullOrEmpty(pkgId)) {
                if (service.ProjectMode.ProjectBusiness.TryGetValue(pkgId, out var businessModel)) {
                    businessModel.DataModels[row.Id] = row;
                    // 【触发】
                    SingleApp.RefreshAddDataItemAction?.Invoke(row);
                    // Validation is run on this single row, not on its owner or related items.
                    ModelValidationService.Instance().ExcuteValidation(new[] { row });
                }
            }
        }
    }

    /// <summary>
    /// 创建新的数据关系
    /// </summary>
    /// <param name="service"></param>
    /// <param name="pkgId"></param>
    /// <param name="relation"></param>
    public static void AddNew(this ICurrentService service, string pkgId, DataRelation relation) {
        // When pkgId is not itself a package key, the relation is stored in the package that owns
        // its TargetId instead, using the same search as TryGetPackageOwner. If neither pkgId nor
        // the target resolves, the relation is dropped without a callback. TrySetDataProperty
        // always passes a real package key, so it never takes the fallback.
        if (relation != null) {
            if (!string.IsNullOrEmpty(pkgId)) {
                if (!service.ProjectMode.ProjectBusiness.ContainsKey(pkgId)) {
                    // TryGetPackageOwner can also return packages from auxiliary resources or
                    // referenced projects, but the TryGetValue below only looks in the current
                    // project, so such a result still stores nothing.
                    if (service.TryGetPackageOwner(relation.TargetId, out var pkg)) {
                        pkgId = pkg.Id;
                    }
                }
                if (service.ProjectMode.ProjectBusiness.TryGetValue(pkgId, out var businessModel)) {
                    // The relation callback also receives the package, since relations are stored
                    // per package rather than per map set.
                    businessModel.Relations[relation.Id] = relation;
                    // 【触发】
                    SingleApp.RefreshAddRelationAction?.Invoke(relation, businessModel);
                }
            }
        }
    }

    /// <summary>
    /// 创建新的可视元素
    /// </summary>
    /// <param name="service"></param>
    /// <param name="ele"></param>
    public static bool AddNew(this ICurrentService service, ElementItem ele) {
        // The element's OwnerId must name a map set; TryGetMapSet searches the current project,
        // then referenced projects, then auxiliary resources, and the first map set found receives
        // the element, replacing any element with the same Id.
        if (ele != null) {
            if (!string.IsNullOrEmpty(ele.OwnerId)) {
                if (service.TryGetMapSet(ele.OwnerId, out var mapset)) {
                    mapset.ElementModels[ele.Id] = ele;
                    // 【触发】
                    SingleApp.RefreshAddElementAction?.Invoke(ele, mapset);
                    // true is returned only after the element is stored and the callback has run;
                    // empty OwnerId, a null element or an unknown map set give false.
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 【尝试】【应用】新【构造型】。可尝试应用多个构造型。【普通应用新构造型，必须被基类支持】，【若不被基类支持会尝试转换的】【不被基类支持的在ElementTypeConversion调用之前走这里】
    /// 必须重新给Metaclass属性赋新值，即SchemaId</summary>
    /// <param name="dataItem"></param>
    /// <param name="stereotype"></param>
    /// <returns>是否需要修改元素的Subtype</returns>
    public static bool TryApplyNewStereotype(this ICurrentService service, DataItem dataItem, string[] stereotypes) {
        // Works in two passes and collects in lstApply every stereotype id that should remain in
        // the metatype value. The first pass walks the ids already in that value: ids missing from
        // the new list are removed through StereotypeBuilder and may push SchemaId back to a
        // metaclass customization; ids still wanted are kept. The second pass adds the new ids
        // after FilterStereotypes. The return value reports whether SchemaId changed.
        List<string> lstApply = new List<string>();
        //元素是Metaclass的schemaId,Metatype属性的value是构造型的SchemaId。
        string originalSchemaId = dataItem.SchemaId;
        // isRepelled becomes true once SchemaId has been moved to another customization, either
        // while dropping an inherent stereotype or by applying a HideMetatype stereotype; after
        // that, further HideMetatype stereotypes are skipped.
        bool isRepelled = false;
        // isLimited marks an item that has no concrete inherent stereotype (empty
        // existedStereotypes, a null metatype value, or a fallback to its metaclass
        // customization); only then may a HideMetatype stereotype take over SchemaId in the second
        // pass.
        bool isLimited = false;
        // The method reads propMetaType.Value on the next line, so it requires the item to already
        // carry the metatype property.
        DataProperty propMetaType = dataItem.DataProperties.Find(o => o.SchemaId == "681aa9f0-1d88-485e-a7d8-2b6d52e82519");
        // The old value is kept so that the property callback at the end fires only when the
        // joined list actually differs.
        string original681aa9f0Value = propMetaType.Value;
        
        
        // A null value means no stereotype was ever recorded, so the first pass is skipped and
        // isLimited is set. An empty string is not null and enters this branch, where splitting
        // simply yields no ids.
        if (propMetaType.Value != null) {
            // 确认这个元素本来是什么：获取构造型属性的值看元素满足的构造型
            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(service, dataItem.SchemaId, out var metaClass, out var existedStereotypes)) {
                // TryGetInherentMetaClassAndStereotype splits SchemaId into its metaclass and the
                // stereotypes it stands for; a null stereotype array means the schema is the
                // metaclass itself.
                isLimited = existedStereotypes == null;
                //构造型，分割
                string[] orginalAttachStereotypes = propMetaType.Value.Split(';', StringSplitOptions.RemoveEmptyEntries);
                //确认是否有【冲突】的构造型；
                //确认是否有【不冲突】的构造型
                foreach (var eachStereotypeId in orginalAttachStereotypes) {
                    // Example: current value "A;B" and new list ["B","C"]. A is removed here, B is
                    // kept in lstApply, and C is added in the second pass, giving "B;C". A null
                    // new list removes every current id.
                    if (stereotypes == null || !stereotypes.Contains(eachStereotypeId)) {
                        //此构造型不在新构造型列表里，要被移除
                        //遍历至基类，重新确认元素的Metaclass和stereotype
                        if (existedStereotypes != null) {
                            // Only the first inherent stereotype is tied to SchemaId; removing any
                            // other id changes the builder data and the metatype value but leaves
                            // SchemaId alone.
                            if (existedStereotypes[0].Id == eachStereotypeId) {
                                // If the metaclass has its own customization the item falls back
                                // to it, except that a Diagram keeps its SchemaId; either way the
                                // item is now limited, so a HideMetatype stereotype may claim it
                                // later.
                                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, metaClass.Id, out var metaCustomization)) {
                                    if (metaClass.Name != "Diagram") {
                                        dataItem.SchemaId = metaCustomization.Id;
                                    }
                                    isLimited = true;
                                } else {
                                    //遍历Schema基类，直至最上级。找能用的构造型。
                                    if (SchemaExtends.IsAbstract(service,metaClass.Id)) {
                                        // For these two abstract metaclasses a concrete
                                        // replacement is chosen by which marker properties the
                                        // item carries; the first matching check wins, in the
                                        // order written.
                                        if (metaClass.Id == "5345d44a-d1b2-f76c-e14a-3181d1720f73") {
                                            if (dataItem.DataProperties.Exists(o => o.SchemaId == "59b53819-04eb-9db2-39bb-92393d13d886")) {
                                                //ClassifierRef
                                                metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == "7b0e83dc-af53-ab10-65ea-8cdf7b1f9163");
                                            } else if (dataItem.DataProperties.Exists(o => o.SchemaId == "b9eaac7e-3526-88b4-d359-e2cc72ebe4f6")) {
                                                //Property
                                                metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == "2404a7b3-4b07-e2c9-b443-23f56bf38524");
                                            }  else if (dataItem.DataProperties.Exists(o => o.SchemaId == "8e73538a-2402-f00d-b9a1-c3113d34ef8d")) {
                                                //Port
                                                metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == "a5c1025c-38df-28da-1e76-d45bf2d8145a");
                                            }  else  {
                                                // None of the three marker properties is present, so
                                                // a fixed default metaclass is used.
                                                metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == "5df9e334-74bf-9e9b-b5ff-84e40fb80739");
                                            }
                                        } else if (metaClass.Id == "1da435d1-0644-7200-cc6a-f532b5180449") {
                                            // Only one marker property is checked for this
                                            // metaclass; without it metaClass stays the abstract
                                            // one and the customization search below runs on it.
                                            if (dataItem.DataProperties.Exists(o => o.SchemaId == "b73a2f80-2bf5-691a-1172-860d06da5323")) {
                                                //Match
                                                metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == "8b6c42a2-15bb-7d0e-28ed-fab70ba68ae5");
                                            } 
                                        }else {
                                            // For any other abstract metaclass, the first
                                            // "generalization" schema relation whose TargetId is
                                            // this metaclass is taken, and its SourceId becomes
                                            // the metaclass used for the customization search.
                                            var gener = service.SchemaMode.SchemaRelations.FirstOrDefault(o => o.TargetId == metaClass.Id && o.RelationType == "generalization");
                                            if (gener != null) {
                                                metaClass = service.SchemaMode.SchemaDatas.FirstOrDefault(o => o.Id == gener.SourceId);
                                            }
                                        }
                                    } else if(metaClass.Id == CustomizationExtend.ToStereotypeId("Class")) {
                                        //FR_* 变体特殊处理
                                        if (dataItem.DataProperties.Exists(o => o.SchemaId == "3fb617b1-a6f1-28db-59b9-389c069dd46e") && 
                                            dataItem.DataProperties.Exists(o => o.SchemaId == "71361207-7b9c-edc7-412e-d14d99b3e15a")) {
                                            // A Class that carries both of these marker properties
                                            // (the same pair IsGeneralizedFromAssociationClass
                                            // checks) is mapped to a fixed replacement metaclass.
                                            metaClass = service.SchemaMode.SchemaDatas.Find(o => o.Id == "bb8c924d-0096-1a94-5d26-8a7648558140");//FR_DomainModelClass
                                        }
                                    }
                                    //查找当前【构造应用】实例的元素类型
                                    var cus = service.CustomizationMode.Customizations.Find(o => o.CustomizationTarget.Contains(metaClass.Id));
                                    // The first customization whose CustomizationTarget contains
                                    // the chosen metaclass id becomes the new SchemaId; isRepelled
                                    // is set only when that happens, and a Diagram keeps its
                                    // SchemaId.
                                    if (cus != null) {
                                        if (metaClass.Name != "Diagram") {
                                            dataItem.SchemaId = cus.Id;
                                            isRepelled = true;
                                        }
                                    }
                                }
                            }
                        }
                        // Every id missing from the new list is removed from the builder data,
                        // whether or not SchemaId was changed above.
                        StereotypeBuilder.Instance().RemoveStereotype(ref dataItem, eachStereotypeId);
                    } else {
                        //新构造型里已包含的，不用移除
                        lstApply.Add(eachStereotypeId);
                    }
                }
            }
        } else {
            // Nothing recorded yet, so the item is treated as limited and the first HideMetatype
            // stereotype may set its SchemaId.
            isLimited = true;
        }
        
        // 应用新的构造型；如果应用的构造型中已经在lstApply中出现过，则跳过这个构造型
        stereotypes = FilterStereotypes(service, stereotypes);
        // FilterStereotypes can return the array unchanged, a shorter copy, or null when given
        // null; with null, the second pass is skipped and only the kept ids survive.
        if(stereotypes!=null) {
            foreach(string eachSter in stereotypes) {
                // Ids kept in the first pass are already applied in the builder, so they are not
                // added again.
                if(lstApply.Contains(eachSter)) {
                    continue;
                }
                // Stereotypes that have their own customization are handled separately from plain
                // ones, because applying them may change the item's SchemaId.
                if(CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork,eachSter,out var customizationStereotypes)) {
                    //【目前只考虑一种情况。】构造应用。如果metatype属性的v已经为空，或undefined，则把metatype属性的值改为现在的spical构造型的schemaId
                    if(customizationStereotypes.HideMetatype) {
                        //1。 已经被repel过
                        if (isRepelled) {
                            // Once SchemaId has been moved, another HideMetatype stereotype is
                            // neither added to the builder nor recorded in the metatype value.
                            continue;
                        }
                        //2。元素的metatype属性是undefined或empty
                        //3。metatype属性还未被确定过Metaclass
                        if(isLimited) {
                            // A limited item takes on this stereotype's customization as its
                            // SchemaId, and the stereotype is applied through the builder first.
                            StereotypeBuilder.Instance().AddStereotype(ref dataItem, eachSter);
                            dataItem.SchemaId = customizationStereotypes.Id;
                            //修改属性
                            isRepelled = true;
                            //要记录新加，话说不加也行
                            lstApply.Add(eachSter);
                        } else {
                            // On an item that is not limited, a HideMetatype stereotype is not
                            // applied through the builder; it is only recorded when lstApply is
                            // still empty, so it can appear only as the first entry of the
                            // metatype value.
                            if (lstApply.Count == 0) {//如果之前没有记录 “真正”的构造型，但是新家的构造型待修改元素metaclass属性，记录一笔
                                lstApply.Add(eachSter);
                            }
                            //否则不添加类，因为已经有一个构造型了
                        }
                    } else {
                        // A customization without HideMetatype is applied like a plain stereotype
                        // and never touches SchemaId.
                        StereotypeBuilder.Instance().AddStereotype(ref dataItem, eachSter);
                        lstApply.Add(eachSter);
                    }
                } else {
                    // Ids without a customization are always applied and recorded, in the order
                    // they appear in the filtered list.
                    StereotypeBuilder.Instance().AddStereotype(ref dataItem, eachSter);
                    lstApply.Add(eachSter);
                }
            }
        }

        // 更改元素类型属性【681aa9f0-1d88-485e-a7d8-2b6d52e82519】的值
        propMetaType.Value = string.Join(";",lstApply);
        // The value is rebuilt as kept ids followed by added ids, for example ["B","C"] gives
        // "B;C". An empty lstApply gives "", so an item whose value was null now reports a change
        // and fires the callback.
        if (original681aa9f0Value != propMetaType.Value) {
            //【触发】
            SingleApp.RefreshPropertyDataAction?.Invoke(dataItem, propMetaType,original681aa9f0Value);
        }
        // Validation runs on every call, even when nothing changed.
        ModelValidationService.Instance().ExcuteValidation(new[] { dataItem });
        // true tells the caller that SchemaId was replaced, either in the removal pass or by a
        // HideMetatype stereotype.
        return originalSchemaId != dataItem.SchemaId;

    }

    /// <summary>
    /// 尝试元素类型转换。其实操作和上面一样
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataItem"></param>
    /// <param name="newSchemaId"></param>
    /// <returns></returns>
    public static bool ElementTypeConversion(this ICurrentService service, DataItem dataItem, string newSchemaId) {
        // Converts the item only when newSchemaId is a customization id in the current work;
        // otherwise it returns false and leaves the item untouched.
        var cus = SingleApp.Instance().CurrentWork.CustomizationMode.Customizations.Find(o => o.Id == newSchemaId);
        if (cus == null) return false;
        // SchemaId is switched first, then a throwaway instance of the new type supplies the
        // target property set. Building that instance also takes a sort index from the project
        // seed, although the instance is never stored.
        dataItem.SchemaId = newSchemaId;
        DataItem cusSchemaItem =CreateInstance(service,newSchemaId);
        //删除旧的匹配不上的属性。
        List<DataProperty> delProperties = new List<DataProperty>();
        //待添加的属性信息
        List<DataProperty> appendProperties = new List<DataProperty>();
        // Properties whose SchemaId the new type lacks are queued for deletion; shared properties
        // keep their values except the metatype property, which is replaced by the template's
        // value.
        foreach (var item in dataItem.DataProperties) {  
            if (!cusSchemaItem.DataProperties.Exists(o => o.SchemaId == item.SchemaId)) {
                delProperties.Add(item);
            }else {  
                //【ChangeElementType】需要检查更新构造型信息
                if ("681aa9f0-1d88-485e-a7d8-2b6d52e82519" == item.SchemaId) {  
                    // The metatype value comes from the template, so stereotypes recorded under
                    // the old type are not carried over.
                    item.Value = cusSchemaItem.DataProperties.Find(o => o.SchemaId == item.SchemaId)?.Value;  
                }
            }
        }
        // Properties the new type has but the item lacks are taken from the template; the appended
        // DataProperty objects are the template's own instances with the template's values.
        foreach (var item in cusSchemaItem.DataProperties) {
            if (!dataItem.DataProperties.Exists(o => o.SchemaId == item.SchemaId)) {
                appendProperties.Add(item);
            }
        }
        // Deletion is done after the loops because a List cannot be changed while it is being
        // enumerated; matching is by SchemaId, so every property sharing a queued SchemaId is
        // dropped.
        dataItem.DataProperties.RemoveAll(o => delProperties.Exists(a => a.SchemaId == o.SchemaId));
        dataItem.DataProperties.AddRange(appendProperties);
        // Returns true whenever the customization exists; unlike TryApplyNewStereotype, no
        // validation or callback runs here.
        return true;
    }

    /// <summary>
    /// Drops metaclass-origin ids from a mixed list so that they do not compete with ordinary
    /// stereotypes. Only ids that some customization targets and that resolve to schema data are
    /// classified. Example: [M, S] with M of Metaclass origin and S of Stereotype origin gives [S];
    /// [M1, M2] is returned unchanged because nothing of normal origin is present. Null and
    /// one-element arrays are returned as given.
    /// </summary>
    private static string[] FilterStereotypes(ICurrentService service,string[] sters) {
        if (sters == null || sters.Length < 2) return sters;//小于2个构造型。构造型不存在冲突问题。
        List<string> lstBlocked = new List<string>();
        bool hasNormal=false;
        for (int i = 0; i < sters.Length; i++) {
            // An id that no customization targets is neither blocked nor counted as normal, so it
            // always survives filtering.
            if (service.CustomizationMode.Customizations.Exists(o => o.CustomizationTarget.Contains(sters[i]))) {
                if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, sters[i], out var sd)) {
                    if (sd != null) {
                        SchemaDataItem stereotype = sd; 
                        if (stereotype.Origin == (int)SchemaOrigin.Metaclass) {
                            lstBlocked.Add(sters[i]);
                        } else if (stereotype.Origin == (int)SchemaOrigin.Stereotype || stereotype.Origin == (int)SchemaOrigin.ExtendStereotype) {
                            hasNormal = true;
                        }
                    }
                }

            } 
        }
        // Filtering happens only when both kinds are present; the original order of the remaining
        // ids is kept.
        if (hasNormal && lstBlocked.Count > 0) {
            List<string> lstCurrentStereotypes = new List<string>();
            for (int i = 0; i < sters.Length; i++) {
                if (!lstBlocked.Contains(sters[i])) {
                    lstCurrentStereotypes.Add(sters[i]);
                }
            }
            return lstCurrentStereotypes.ToArray();
        } else {
            return sters;
        }
    }
    

    /// <summary>
    /// 【尝试】附加扩展型构造型（只有扩展型可用这个函数）
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="stereotype"></param>
    /// <returns></returns>
    public static bool TryAttachExtraStereotypes(this ICurrentService service,DataItem dataItem, params string[] stereotypes) {
        // Appends stereotype ids to the metatype value without removing any. For an item with no
        // inherent stereotype, the first id that has its own customization becomes the SchemaId
        // and triggers reassembly; later customization-backed ids are skipped, and plain ids are
        // added through the builder. For an item with inherent stereotypes, ids already in the
        // value and customization-backed ids are skipped. Validation always runs and the result is
        // always true.
        bool stereFlg = false;
        //运行到这个方法时，已经判断过元素满足Metaclass
        DataProperty mataType = dataItem.DataProperties.Find(o => o.SchemaId == "681aa9f0-1d88-485e-a7d8-2b6d52e82519");
        // Without a metatype property nothing is applied, but validation still runs and true is
        // still returned.
        if (mataType != null) {
            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(service, dataItem.SchemaId, out var metaClass, out var existedStereotypes)) {
                if (existedStereotypes == null || existedStereotypes.Length == 0) {
                    //被limited元素（只有metaClass, 没有具体的构造型）
                    foreach (var eachTempStereotypeId in stereotypes) {
                        if (CustomizationExtend.TryGetCustomizationItemBy(service,eachTempStereotypeId,out var subMetaclass)) {
                            //如果已经找到构造型实例，则】取第一个构造型作为元素的MetaClass属性值
                            if (!stereFlg) {
                                //【第一个构造应用信息，判断是否需要修改元素的SubClass】 
                                stereFlg = true;
                                // The item takes on the first customization-backed stereotype as
                                // its SchemaId, and the stereotype and extended-model builders
                                // reassemble for the new schema; the metaclass builder is not run
                                // again.
                                dataItem.SchemaId = subMetaclass.Id;
                                //修改属性
                                StereotypeBuilder.Instance().Assemble(ref dataItem);
                                //修改扩展属性
                                ExtendedModelBuilder.Instance().Assemble(ref dataItem);
                                if (!string.IsNullOrEmpty(mataType.Value)) {
                                    // TrimEnd keeps a single separator even when earlier removals
                                    // left a trailing ';', for example "A;" plus B gives "A;B".
                                    mataType.Value = mataType.Value.TrimEnd(';') + ";" + eachTempStereotypeId;
                                } else {
                                    mataType.Value = eachTempStereotypeId;
                                }
                            }
                            // Every customization-backed id ends the iteration here, so only the
                            // first one changes SchemaId and the rest are ignored.
                            continue;
                        }
                        // Plain stereotypes on a limited item are added through the builder and
                        // appended, with no duplicate check against the current value.
                        StereotypeBuilder.Instance().AddStereotype(ref dataItem, eachTempStereotypeId);
                        if (!string.IsNullOrEmpty(mataType.Value)) {
                            mataType.Value = mataType.Value.TrimEnd(';') + ";" + eachTempStereotypeId;
                        } else {
                            mataType.Value = eachTempStereotypeId;
                        }
                    }
                    //限制性元素不用修改获取不到繁殖实例的构造型了，因为就算应用Subclass之外的构造型，也不能修改限制性元素的metatype属性
                } else {
                    //可以使用的构造型
                    foreach (var eachTempSteId in stereotypes) {
                        // The check is a substring test on the joined value rather than a
                        // comparison against the split list.
                        if (mataType.Value.Contains(eachTempSteId)) {
                            //如果已经包含，就不用重新应用它了。
                            continue;
                        }
                        // Customization-backed ids would change the element type, which this
                        // method does not do for an item that already has inherent stereotypes.
                        if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, eachTempSteId, out var _)) {
                            //如果是扩展子类，要被skip
                            continue;
                        }
                        StereotypeBuilder.Instance().AddStereotype(ref dataItem, eachTempSteId);
                        if (mataType != null) {
                            if (!string.IsNullOrEmpty(mataType.Value)) {
                                mataType.Value = mataType.Value.TrimEnd(';') + ";" + eachTempSteId;
                            } else {
                                mataType.Value = eachTempSteId;
                            }
                        }
                    }

                }
            }
        }
        ModelValidationService.Instance().ExcuteValidation(new[] { dataItem });
        return true;
    }

    /// <summary>
    /// 【尝试】删除扩展类
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="stereotype"></param>
    /// <returns></returns>
    public static bool TryRemoveExtraStereotypes(this ICurrentService service, DataItem dataItem, params string[] stereotypes) {
        // Removes each listed id from the builder and from the metatype value, leaving SchemaId
        // unchanged. The text edit removes "id;" when present, otherwise "id". Example: from
        // "A;B", removing A gives "B", while removing B gives "A;"; the trailing separator is
        // later absorbed by the TrimEnd in TryAttachExtraStereotypes. Validation always runs and
        // the result is always true.
        bool sterFlg = false;
        //运行到这个方法时，已经判断过元素满足Metaclass
        DataProperty metatype = dataItem.DataProperties.Find(o => o.SchemaId == "681aa9f0-1d88-485e-a7d8-2b6d52e82519");
        if (metatype != null && !string.IsNullOrEmpty(metatype.Value)) {
            foreach (var eachTempStereotypeId in stereotypes) {
                // Matching is a substring test on the joined value, the same as
                // IsApplyStereotypes.
                if (metatype.Value.Contains(eachTempStereotypeId)) {
                    StereotypeBuilder.Instance().RemoveStereotype(ref dataItem, eachTempStereotypeId);
                    metatype.Value = metatype.Value.Contains(eachTempStereotypeId + ";") ? metatype.Value.Replace(eachTempStereotypeId + ";", "") : metatype.Value.Replace(eachTempStereotypeId, "");
                }
            }
        }
        ModelValidationService.Instance().ExcuteValidation(new[] { dataItem });
        return true;
        
    }

    /// <summary>
    /// 查找【可应用的构造型】。from schemaId to 【适用的stereotypes list】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemaId"></param>
    /// <param name="stereotypes"></param>
    /// <returns></returns>
    public static bool TryGetApplicableStereotypesBy(this ICurrentService service, string schemaId, out List<DataItem> stereotypes) {
        // Collects the stereotype definitions that can be applied to items of schemaId, sorted by
        // Value. Base ids come from the inherent stereotypes, or from the metaclass when there are
        // none; each base is widened with its generalized ends. Every data item of the Extension
        // schema that targets one of those ids contributes its SourceId plus that source's derived
        // stereotypes, and each id that resolves to a data item is added once.
        List<DataItem> dataItems = new List<DataItem>();
        List<string> stereotypeIds = new List<string>();//用来盛放【所有】可应用的构造型
        bool isLimit = false;
        // When the schema cannot be split into metaclass and stereotypes, stereotypeIds stays
        // empty and the method returns false with a null list.
        if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(service, schemaId, out var metaClass, out var orgStereotypes)) {
            if ( orgStereotypes != null && orgStereotypes.Length != 0) {
                foreach (var item in orgStereotypes) {
                    // The item counts as limited when any inherent stereotype is the target of a
                    // customization; limited items later get only defined stereotypes, not
                    // customization-backed subtypes.
                    if (service.CustomizationMode.Customizations.Exists(o => {
                            return o.CustomizationTarget.Contains(item.Id);
                        })) isLimit = true;
                    // Only the base id reported by TryGetInheritItemsOfStereotype is kept, not the
                    // stereotype itself; duplicates between inherent stereotypes are removed right
                    // after.
                    if (SchemaExtends.TryGetInheritItemsOfStereotype(service, item.Id, out var baseId, out var stereretypes))  {
                        // 把子类型的id加入到列表
                        stereotypeIds.Add(baseId);
                    }
                }
                stereotypeIds = stereotypeIds.Distinct().ToList();
            } else {
                // No inherent stereotypes means the metaclass itself is the only base.
                stereotypeIds.Add(metaClass.Id);
            }
           
            
        }
        //构造型的生成
        var extSchemaId = CustomizationExtend.ToSchemaId("Extension");
        // Each base id is followed by the ids GetGeneralizedEndBy returns for it (called with
        // true), then the combined list is de-duplicated so each id is queried once.
        if (stereotypeIds.Count > 0) {
            List<string> stereotypeIdsPlus = new List<string>();
            foreach (var eachStereotypeId in stereotypeIds) {
                stereotypeIdsPlus.Add(eachStereotypeId);
                stereotypeIdsPlus.AddRange(SchemaExtends.GetGeneralizedEndBy(service, eachStereotypeId, true));
            }
            stereotypeIdsPlus = stereotypeIdsPlus.Distinct().ToList();
            foreach (var eachStereotypeId in stereotypeIdsPlus) {
                // TryGetDataItemByTarget searches the current project directly and referenced
                // projects and auxiliary resources through the cache indexes, so extensions
                // defined in any of them are found.
                if (TryGetDataItemByTarget(service,eachStereotypeId, out var items)) {
                    var allExtensions = items.FindAll(o => o.SchemaId == extSchemaId);
                    List<string> enableEnds = new List<string>();
                    foreach (var item in allExtensions) {
                        enableEnds.Add(item.SourceId);
                        enableEnds.AddRange(SchemaExtends.GetDerivedStereotypes(service,item.SourceId));
                        // enableEnds is cleared after each extension, so this inner loop sees only
                        // the current extension's source and its derived stereotypes.
                        foreach (var ster in enableEnds) {
                            // A limited item skips any candidate that is a customization target
                            // unless it is one of the item's own inherent stereotypes.
                            if (isLimit) {
                                //限制性元素是不应用子类的，只应用基类型，只应用定义出来的构造型
                                if (!orgStereotypes.Any(o=>o.Id== ster) && service.CustomizationMode.Customizations.Exists(o => {
                                        return o.CustomizationTarget.Contains(ster);
                                    })) continue;//判定为子类
                            }
                            if (TryGetDataItem(service, ster,out DataItem endData)) {
                                // Results are de-duplicated by data item Id because several bases
                                // and extensions can lead to the same stereotype.
                                if (!dataItems.Exists(o => o.Id == endData.Id)) {
                                    dataItems.Add(endData);
                                }
                            }

                        }
                        enableEnds.Clear();
                    }
                }
            }
        }
        //排序
        if (dataItems.Count > 0) {
            // Sorting uses string.CompareTo on Value, which compares by the current culture.
            dataItems.Sort((a, b) => a.Value.CompareTo(b.Value));
            stereotypes = dataItems;
            return true;
        }
        stereotypes = null;
        return false;
    }
    
    
    /// <summary>
    /// 【判定】元素是否已经【满足】某些构造型
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataItem"></param>
    /// <param name="stereotypes">判定的构造型</param>
    /// <returns></returns>
    public static bool IsApplyStereotypes(this ICurrentService service,DataItem dataItem, params string[] stereotypes) {
        // true only when every requested id is a substring of the metatype value. Example: value
        // "A;B" with ["A"] gives true and with ["C"] gives false. With no ids requested, any
        // non-empty value yields true.
        DataProperty metatype = dataItem.DataProperties.Find(o => o.SchemaId == "681aa9f0-1d88-485e-a7d8-2b6d52e82519");
        if (metatype != null && !string.IsNullOrEmpty(metatype.Value)) {
            foreach (var eachTempStereotypeId in stereotypes) {
                if (!metatype.Value.Contains(eachTempStereotypeId)) {
                    return false;
                }
            }
        } else {
            // An item with no recorded stereotypes satisfies only an empty request; an explicit
            // null array yields false.
            if(stereotypes is not null && stereotypes.Length == 0) {
                return true;
            } else {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 元素任是一个【关联类】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    public static bool IsGeneralizedFromAssociationClass(this ICurrentService service, DataItem dataItem) {
        // true when SchemaId generalizes from the Class schema and the item carries both marker
        // properties; the same pair selects the replacement metaclass in TryApplyNewStereotype.
        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Class"))) {
            if (dataItem.DataProperties.Exists(o => o.SchemaId == "3fb617b1-a6f1-28db-59b9-389c069dd46e") &&
                dataItem.DataProperties.Exists(o => o.SchemaId == "71361207-7b9c-edc7-412e-d14d99b3e15a")) {
                return true;
            }
        }
        return false;
    }


    #region 【尝试】更改项目信息
    /// <summary>
    /// 【尝试】更改项目信息
    /// </summary>
    /// <param name="service"></param>
    /// <param name="proName"></param>
    /// <returns></returns>
    public static bool TrySetProjectName(this ICurrentService service, string proName) {
        // An empty name is rejected. Otherwise the name is written to ProjectService and mirrored
        // into the Value of the package whose key equals the project Key, if such a package
        // exists. No callback or validation runs.
        if (!string.IsNullOrEmpty(proName)) {
            service.ProjectMode.ProjectService.ProjectName = proName;
            string key = service.ProjectMode.ProjectService.Key;
            if (service.ProjectMode.ProjectBusiness.ContainsKey(key)) {
                service.ProjectMode.ProjectBusiness[key].Value = proName;
            }
            return true;
        }
        return false;
    }
    #endregion

    #region 【尝试】更改可视元素
    /// <summary>
    /// 【尝试】修改节点
    /// </summary>
    /// <param name="service"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    public static bool TryModifyElementItem(this ICurrentService service, ElementItem element) {
        // Replaces a stored element with the given instance. The owning package is found from
        // element.OwnerId, an element with the same Id must already exist somewhere in that
        // package, and OwnerId must be a map set key in that package; the previous instance is
        // read from that map set and passed to the callback.
        if (service.TryGetPackageOwner(element.OwnerId,out var pkg)) {
            if (TryGetElementItem(pkg, element.Id,out var originalElement)) {
                if (pkg.MapModels.TryGetValue(element.OwnerId, out var mapset)) { 
                    ElementItem oldElement = mapset.ElementModels[originalElement.Id];
                    // The old entry is removed before the new one is written under element.Id, so
                    // the replacement takes the same key.
                    mapset.ElementModels.Remove(originalElement.Id);
                    mapset.ElementModels[element.Id] = element;
                    // 【触发】
                    SingleApp.RefreshModifyElementAction?.Invoke(mapset, element, oldElement);
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    #region 【尝试】更改【数据模型的属性值】
    /// <summary>
    /// 【尝试】修改DataProperty
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataItem"></param>
    /// <param name="propertyId"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TrySetDataProperty(this ICurrentService service, DataItem dataItem, string propertyId,string value) {
        // Writes the property value and then rebuilds the relations that encode references held by
        // that property. Relations from this item whose Value is propertyId are removed in every
        // package, and one new relation is added per referenced id. The value-change callback
        // fires only when the value changed, but the relation rebuild and validation always run.
        // Returns false only when the item lacks the property.
        string oldValue = string.Empty;
        DataProperty dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == propertyId);
        if (dataProperty != null) {
            oldValue = dataProperty.Value;
            dataProperty.Value = value;
            // 数据模型关系的修改也在这里发生了
            TryRemoveDataRelationBy(SingleApp.Instance().CurrentWork, dataItem.Id,propertyId, out _);
            //将value的值分割，获取切割出来的guId，重新添加guid对应的关系数据
            string safeValue = value ?? string.Empty;
            // A null value is treated as empty, so it removes all references and adds none.
            string[] guIds = safeValue.Split(';', StringSplitOptions.RemoveEmptyEntries);
            // New relations are stored in the package that owns the item; if no owner is found,
            // the old relations are already gone and none are added.
            if (TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var owner)) {
                foreach (var eachId in guIds) {
                    // A token counts as a reference when it parses as a GUID or starts with '_'
                    // and is longer than 30 characters. Example: "g1;label;g2" with g1 and g2
                    // GUIDs yields two relations, and "label" is ignored.
                    if ( Guid.TryParse(eachId, out _) || (eachId.StartsWith("_") && eachId.Length>30)) {
                        DataRelation relation = new DataRelation() {
                            Id = Guid.NewGuid().ToString(),
                            SourceId = dataItem.Id,
                            TargetId = eachId,
                            Value = propertyId,
                        };
                        // Each relation goes through AddNew, so the add-relation callback fires
                        // once per reference; owner.Id is a package key, so AddNew's owner
                        // fallback is not used.
                        AddNew(SingleApp.Instance().CurrentWork, owner.Id,relation);
                    }
                }
            }
            if (oldValue != dataProperty.Value) {
                //【触发】
                SingleApp.RefreshPropertyDataAction?.Invoke(dataItem, dataProperty, oldValue);
            }
            ModelValidationService.Instance().ExcuteValidation(new[] { dataItem });
            return true;
        }
        return false;
    }
    #endregion

    #region [尝试]更改【从属关系】
    /// <summary>
    /// 【尝试】设置被代理对象【数据项】的ownerId。
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id">数据项ID</param>
    /// <param name="newOwnerId">改变后的数据项</param>
    /// <returns></returns>
    public static bool SetDataItemOwnership(this ICurrentService service, string id, string newOwnerId) {
        #region 【确定工程】
        // Re-parents an item by setting its OwnerId and, when it crosses packages, moving it with
        // its subtree into the new owner's package. Both ids must be non-empty and distinct, and
        // each must resolve through TryGetPackageOwner to a package. The field-update callback
        // fires before any change, and validation runs only when the move succeeded.
        bool isOk = false;
        //id或newOwnerId为空时候false，newOwnerId应该移除id从属关系
        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(newOwnerId) || id == newOwnerId) {
            return isOk;
        }
        // newOwnerId may itself be a package, or an item held inside one; its containing package
        // becomes the destination.
        if (!service.TryGetPackageOwner(id, out var pkg) || !service.TryGetPackageOwner(newOwnerId, out var newOwner)) {
            return isOk;
        }
        #endregion
        // The item is looked up across the current project, auxiliary resources and referenced
        // projects; if it is not found, false is returned without any callback.
        if (service.TryGetDataItem(id, out var original)) {
            // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
            // 【处理型】
            SingleApp.DataItemFieldUpdateAction?.Invoke(original, nameof(original.OwnerId), newOwnerId, original.OwnerId);
            // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
            //1。【id归属的包】就是想要【归属工程】的，那么就直接修改【id对应的节点的OwnerId属性】就可以了
            if (pkg.Id == newOwner.Id) {
                string origianlOwnerId = original.OwnerId;
                original.OwnerId = newOwnerId;
                isOk = true;
                // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                // 【触发一次】
                SingleApp.RefreshModifyDataItemAction?.Invoke(original);
                // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
            }
            //2。【id归属的包】不是【目标包】，需要序列化移动数据
            else {
                //2。1类型判断
                if (original is BusinessModel businessModel) {
                    // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                    original.OwnerId = newOwnerId;
                    // Packages all sit in the same ProjectBusiness dictionary, so re-parenting a
                    // package only changes its OwnerId; nothing is moved.
                    isOk = true;
                    // 【触发一次】
                    SingleApp.RefreshModifyDataItemAction?.Invoke(original);
                    // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                } else if (original is MapSetModel mapset) {
                    // A map set leaves its package together with the relations whose SourceId is
                    // the map set. Dictionary.Add is used for the map set, so the destination must
                    // not already hold one with the same Id.
                    if (TryPopMapset(pkg, original.Id, newOwnerId, out var map, out var relations)) {
                        newOwner.MapModels.Add(map.Id, map);
                        foreach (var relation in relations) {
                            newOwner.Relations[relation.Id] = relation;
                        }
                        isOk = true;
                        // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                        // 【触发一次】
                        SingleApp.RefreshDataTransferAction?.Invoke(null,new[] { map }, relations,newOwner,pkg);
                        // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                    } 
                } else if (original != null) {
                    // 此外对于数据项。要排查他的子节点中是否有关系表数据；如果存在关系表数据，这些数据也要序列化移动
                    if (TryPopDataItemChildren(pkg, original.Id, newOwnerId,out var datas, out var relations, out var mapsets)) {
                        //将在pkg内容序列化的数据移动到newOwner中
                        foreach (var data in datas) {
                            // Moved items use indexer assignment, so an item already stored under
                            // the same Id in the destination is replaced rather than rejected.
                            newOwner.DataModels[data.Id] = data;
                        }
                        foreach (var mpt in mapsets) {
                            newOwner.MapModels[mpt.Id] = mpt;
                        }
                        foreach (var rtp in relations) {
                            newOwner.Relations[rtp.Id] = rtp;
                        }
                        // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                        // 【触发】
                        SingleApp.RefreshDataTransferAction?.Invoke(datas, mapsets, relations, newOwner, pkg);
                        // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                        isOk = true;
                    }
                }
            }
            //结束
            if (isOk) {
                // Only the re-parented item is validated, not the descendants that moved with it.
                ModelValidationService.Instance().ExcuteValidation(new[] { original });
            }
        }
        return isOk;
    }

    /// <summary>
    /// 尝试查找数据项
    /// 不可也不应直接getdataitem，外设搜索不可以参与引擎的业务处理
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    public static bool TryFindDataItemInAuxiliaryResources(this IResourceManagerService service, string id, out DataItem dataItem) {
        // Scans only the auxiliary projects of the resource manager and returns the first package
        // entry that is, or holds as data item or map set, the id; the current project is not
        // searched.
        dataItem = null;
        foreach (var projectInstance in service.AuxiliaryResourcesService.AuxiliaryProjects) {
            foreach (var item in projectInstance.ProjectBusiness.Values) {
                if (TryGetDataItem(item, id, out var value)) {
                    dataItem = value;
                    return true;
                }
            }
        }
        return  false;
    }

    #endregion
    #region 【尝试】获取公共模型
    /// <summary>
    /// 【尝试】根据Id获取BusinessModel
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryGetBusinessModel(this ICurrentService service, string id, out BusinessModel value) {
        // The catch turns lookup failures, such as a null id or a missing ProjectMode, into a
        // false result with a null value.
        try {
            return service.ProjectMode.ProjectBusiness.TryGetValue(id, out value);
        } catch (Exception) {
            value = null;
            return false;
        }
    }

    /// <summary>
    /// 【尝试】根据Id获取MapSet
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryGetMapSet(this ICurrentService service, string id, out MapSetModel value) {
        // Search order is current project, then referenced projects, then auxiliary resources, and
        // the first hit wins; an empty id returns false at once.
        if (!string.IsNullOrEmpty(id)) {
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness?.Values) {
                if (businessModel.MapModels.TryGetValue(id, out var mapSet)) {
                    value = mapSet;
                    return true;
                }
            }
            // 二，关联项目
            foreach (var item in service.ProjectMode.ReferencedProject) {
                foreach (var businessModel in item.ProjectBusiness.Values) {
                    if (businessModel.MapModels.TryGetValue(id, out var mapSet)) {
                        value = mapSet;
                        return true;
                    }
                }
            }
            // 三，公共产品线
            foreach (var item in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (var businessModel in item.BusinessModels) {
                    if (businessModel.MapModels.TryGetValue(id, out var mapSet)) {
                        value = mapSet;
                        return true;
                    }
                }
            }
        }
        value = null;
        return false;
    }

    /// <summary>
    /// 【尝试】根据Id获取DataItem
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryGetDataItem(this ICurrentService service, string id, out DataItem value) {
        // Resolves the id as a package, a data item or a map set. Search order is current project,
        // auxiliary resources, then referenced projects, which differs from TryGetMapSet. A null
        // ProjectMode returns false, and exceptions are logged and reported as false.
        try {
            #region 还有包括外设里边的数据项
            if (service.ProjectMode == null) {
                value = null;
                return false;
            }
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetDataItem(businessModel, id, out value)) {
                    return true;
                }
            }
            // 二，公共产品线
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    if (TryGetDataItem(businessModel, id, out value)) {
                        return true;
                    }
                }
            }
            // 三，关联项目
            foreach (ProjectInstance projectInstance in service.ProjectMode.ReferencedProject) {
                foreach (BusinessModel businessModel in projectInstance.ProjectBusiness.Values) {
                    if (TryGetDataItem(businessModel, id, out value)) {
                        return true;
                    }
                }
            }
            #endregion
            
        } catch (Exception e) {
            Log.Error("",e);
        }
        value = null;
        return false;
    }
    


    /// <summary>
    /// 【尝试】根据Id获取ElementItem
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryGetElementItem(this ICurrentService service, string id, out ElementItem value) {
        // Searches map sets in the current project and then in referenced projects; elements in
        // auxiliary resources are not searched. Exceptions are logged and reported as false.
        try {
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetElementItem(businessModel, id, out value)) {
                    return true;
                }
            }
            // 二，关联项目
            foreach (var item in service.ProjectMode.ReferencedProject) {
                foreach (var businessModel in item.ProjectBusiness.Values) {
                    if (TryGetElementItem(businessModel, id, out value)) {
                        return true;
                    }
                }
            }
        } catch (Exception e) {
            Log.Error("",e);
        }
        value = null;
        return false;
    }

    /// <summary>
    /// 【尝试】根据Id查找数据模型关系
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="relation"></param>
    /// <returns></returns>
    public static bool TryGetDataRelationById(this ICurrentService service, string id, out DataRelation relation) {
        // Looks up the relation by its dictionary key in current-project packages first, then in
        // referenced projects; auxiliary resources are not searched.
        if (!string.IsNullOrEmpty(id)) {
            foreach (BusinessModel businessModel in service.ProjectMode?.ProjectBusiness?.Values) {
                if (TryGetDataRelationById(businessModel, id, out relation)) {
                    return true;
                }
            }
            // 二，关联项目
            foreach (var item in service.ProjectMode.ReferencedProject) {
                foreach (var businessModel in item.ProjectBusiness.Values) {
                    if (TryGetDataRelationById(businessModel, id, out relation)) {
                        return true;
                    }
                }
            }
                
        }
        relation = null;
        return false;
    }

    /// <summary>
    /// 【尝试】根据节点ID查找OwnerId
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="model"></param>
    /// <returns></returns>
    public static bool TryGetPackageOwner(this ICurrentService service, string id, out BusinessModel model) {
        // Returns the package that is, or contains, the id. In the current project the id is tried
        // as a package key, then as a map set, a data item and finally an element key inside any
        // map set. Auxiliary resources are tried next (package Id, map set, data item, but not
        // elements), then referenced projects (package key or data item only). An empty id returns
        // false.
        model = null;
        if (!string.IsNullOrEmpty(id)) {
            //1自身为PKG
            if (service.ProjectMode.ProjectBusiness.TryGetValue(id, out var pkg)) {
                model = pkg;
                return true;
            } else {
                // Packages are scanned in dictionary order, and for each package the map set, data
                // item and element checks run before moving to the next package.
                foreach (var item in service.ProjectMode.ProjectBusiness.Values) {
                    //2。数据项模型（如节点），管理映射集
                    if (item.MapModels.ContainsKey(id)) {
                        model = item;
                        return true;
                    }
                    //3。数据项模型（如节点），管理数据项
                    if (item.DataModels.ContainsKey(id)) {
                        model = item;
                        return true;
                    }
                    //4。数据项模型（如Diagram），数据项模型管理的映射集，管理元素
                    foreach (var map in item.MapModels.Values) {
                        if (map.ElementModels.ContainsKey(id)) {
                            model = item;
                            return true;
                        }
                    }
                }
            }
            // 公共产品线
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                // 1。公共产品线
                var file = resourceObject.BusinessModels.Find(o => o.Id == id);
                if (file != null) {
                    model = file;
                    return true;
                }
                foreach (var item in resourceObject.BusinessModels) {
                    //2。数据项模型（如节点），管理映射集
                    if (item.MapModels.ContainsKey(id)) {
                        model = item;
                        return true;
                    }
                    //3。数据项模型（如节点），管理数据项
                    if (item.DataModels.ContainsKey(id)) {
                        model = item;
                        return true;
                    }
                }
            }
            //关联工程
            foreach (ProjectInstance reference in service.ProjectMode.ReferencedProject) {
                if (reference.ProjectBusiness.TryGetValue(id, out var refFile)) {
                    model = refFile;
                    return true;
                } else {
                    foreach (var item in reference.ProjectBusiness.Values) {
                        //3。数据项模型（如节点），管理数据项
                        if (item.DataModels.ContainsKey(id)) {
                            model = item;
                            return true;
                        }
                    }
                }
            }
            
        }
        return false;
    }
    #endregion

    #region 【尝试】获取编程函数相关方法.编程方法是只读的。不会产生编程方法被修改的相关业务，所说编程相关的函数就只有获取了，没有TryRmove、TryAdd
    /// <summary>
    /// 【尝试】获取增加序号
    /// </summary>
    /// <param name="service"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static bool TryGetIncrementIndex(this ICurrentService service,out int index) {
        // Pre-increments the project seed and returns the new value, for example Seed 7 gives
        // index 8 and stores 8. Without a ProjectMode the index is 0, the seed is untouched, and
        // true is still returned; the result is always true.
        if (service.ProjectMode is null) {
            index = 0;
            return true;
        }
        index = 0;
        index = service.ProjectMode.ProjectService.Seed;
        index++;
        service.ProjectMode.ProjectService.Seed = index;
        return true;
    }

    /// <summary>
    /// 【尝试】根据SourceId寻找DataItem集合
    /// </summary>
    /// <param name="service"></param>
    /// <param name="sourceId"></param>
    /// <param name="dataItems"></param>
    /// <returns></returns>
    public static bool TryGetDataItemBySource(this ICurrentService service, string sourceId, out List<DataItem> dataItems) {
        // Gathers every data item whose SourceId matches, from all scopes rather than stopping at
        // the first hit. Current-project packages are scanned directly, while referenced projects
        // and auxiliary resources are read through the DataCacheService source index. An exception
        // yields a null list and false.
        try {
            dataItems = new List<DataItem>();
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetDataItemBySource(businessModel, sourceId, out var items)) {
                    dataItems.AddRange(items);
                }
            }
            // 二，关联项目
            foreach (ProjectInstance projectInstance in service.ProjectMode.ReferencedProject) {
                foreach (BusinessModel businessModel in projectInstance.ProjectBusiness.Values) {
                    if (TryGetDataItemBySource(businessModel, sourceId, out var items, true)) {
                        dataItems.AddRange(items);
                    }
                }
            }
            // 三，公共产品线
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    if (TryGetDataItemBySource(businessModel, sourceId, out var items, true)) {
                        dataItems.AddRange(items);
                    }
                }
            }
            return dataItems.Count > 0;
        } catch (Exception) {
            dataItems = null;
            return false;
        }
    }
    
    /// <summary>
    /// 【尝试】根据TargetId寻找DataItem集合
    /// </summary>
    /// <param name="service"></param>
    /// <param name="targetId"></param>
    /// <param name="dataItems"></param>
    /// <returns></returns>
    public static bool TryGetDataItemByTarget(this ICurrentService service, string targetId, out List<DataItem> dataItems) {
        // Same scopes and index rules as TryGetDataItemBySource, matching on TargetId through the
        // target index; exceptions are logged and yield a null list and false.
        try {
            dataItems = new List<DataItem>();
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetDataItemByTarget(businessModel, targetId, out var items)) {
                    dataItems.AddRange(items);
                }
            }
            // 二，关联项目
            foreach (ProjectInstance projectInstance in service.ProjectMode.ReferencedProject) {
                foreach (BusinessModel businessModel in projectInstance.ProjectBusiness.Values) {
                    if (TryGetDataItemByTarget(businessModel, targetId, out var items, true)) {
                        dataItems.AddRange(items);
                    }
                }
            }

            // 三，公共产品线
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    if (TryGetDataItemByTarget(businessModel, targetId, out var items, true)) {
                        dataItems.AddRange(items);
                    }
                }
            }
            return dataItems.Count > 0;
        } catch (Exception e) {
            Log.Error("",e);
            dataItems = null;
            return false;
        }
    }
    
    /// <summary>
    /// 【尝试】获取mainElement的所有子元素
    /// </summary>
    /// <param name="service"></param>
    /// <param name="mainElement"></param>
    /// <param name="values"></param>
    /// <returns></returns>
    public static bool TryGetChildElementItems(this ICurrentService service, ElementItem mainElement, out List<ElementItem> values) {
        // Returns elements whose AttachId is the main element's Id, searched only in the main
        // element's own map set, which must be stored in the package that TryGetPackageOwner
        // returns for that OwnerId. Only direct attachments are returned.
        List<ElementItem> lst = new List<ElementItem>();
        if (service.TryGetPackageOwner(mainElement.OwnerId, out var pkg)) {
            if (pkg.MapModels.TryGetValue(mainElement.OwnerId, out var map)) {
                foreach (var item in map.ElementModels.Values) {
                    if (item.AttachId == mainElement.Id) {
                        lst.Add(item);
                    }
                }
            } 
        }
        if (lst.Count > 0) {
            values = lst;
            return true;
        }
        values = null;
        return false;
    }
    
    /// <summary>
    /// 【尝试】根据Target查找DataRelation。
    /// </summary>
    /// <param name="service"></param>
    /// <param name="targetId"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryGetDataRelationByTarget(this ICurrentService service, string targetId, out List<DataRelation> relations) {
        // Gathers relations whose TargetId matches from every scope, using the relation target
        // index outside the current project. The list is always non-null, even when false is
        // returned.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(targetId)) {
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetDataRelationByTarget(businessModel, targetId, out var temp)) {
                    relations.AddRange(temp);
                }
            }
            // 二，关联项目
            foreach (ProjectInstance projectInstance in service.ProjectMode.ReferencedProject) {
                foreach (BusinessModel businessModel in projectInstance.ProjectBusiness.Values) {
                    if (TryGetDataRelationByTarget(businessModel, targetId, out var temp, true)) {
                        relations.AddRange(temp);
                    }
                }
            }
            // 三，公共产品线
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    if (TryGetDataRelationByTarget(businessModel, targetId, out var temp, true)) {
                        relations.AddRange(temp);
                    }
                }
            }
        }
        return relations.Count > 0;
    }

    /// <summary>
    /// 【尝试】根据Source查找DataRelation。
    /// </summary>
    /// <param name="service"></param>
    /// <param name="sourceId"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryGetDataRelationBySource(this ICurrentService service, string sourceId, out List<DataRelation> relations) {
        // Mirror of TryGetDataRelationByTarget on SourceId, using the relation source index
        // outside the current project; the list is never null.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(sourceId)) {
            // 一，当前项目
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetDataRelationBySource(businessModel, sourceId, out var temp)) {
                    relations.AddRange(temp);
                }
            }
            // 二，关联项目
            foreach (ProjectInstance projectInstance in service.ProjectMode.ReferencedProject) {
                foreach (BusinessModel businessModel in projectInstance.ProjectBusiness.Values) {
                    if (TryGetDataRelationBySource(businessModel, sourceId, out var temp, true)) {
                        relations.AddRange(temp);
                    }
                }
            }
            // 三，公共产品线
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    if (TryGetDataRelationBySource(businessModel, sourceId, out var temp, true)) {
                        relations.AddRange(temp);
                    }
                }
            }
        }
        return relations.Count > 0;
    }
    #endregion
    #region 【尝试】获取关联型数据项【常规程序员】
    /// <summary>
    /// 如果@dataId被MApSet【引用】，则返回其引用的mapsets
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataId">数据Id</param>
    /// <param name="mapsets"></param>
    /// <returns></returns>
    public static bool TryGetUsageInMapsets(this ICurrentService service,string dataId, out MapSetModel[] mapsets) {
        // Follows each relation whose SourceId is dataId to the element at its TargetId and then
        // to that element's map set. A map set reached through several elements is added once per
        // element, so duplicates stay in the array.
        mapsets = null;
        List<MapSetModel> maps = new List<MapSetModel>();
        if (!string.IsNullOrEmpty(dataId)) {
            if (service.TryGetDataRelationBySource(dataId,out var relations)) {
                foreach (var item in relations) {
                    if (service.TryGetElementItem(item.TargetId,out var element)) {
                        if (service.TryGetMapSet(element.OwnerId, out var mapset)) {
                            maps.Add(mapset);
                        }
                    }
                }
            }
            
        }
        if (maps.Count < 1) {
            return false;
        }

        mapsets = maps.ToArray();
        return true;
    }
    
    /// <summary>
    /// 【尝试】获取My ownership（别人从属于我的数据项【包含数据项和关系项】）
    /// used for property panel below
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataId"></param>
    /// <param name="children"></param>
    /// <returns></returns>
    public static bool TryGetAllDataItemsByOwner(this ICurrentService service, string dataId, out List<DataItem> children) {
        // Collects everything owned by dataId, recursively, and sorts it by SortIndex. The search
        // starts in the package that holds dataId; if that yields nothing, auxiliary resources and
        // then referenced projects are tried. The result includes data items, packages and map
        // sets, but only data items and packages are descended into.
        List<DataItem> childList = new List<DataItem>();
        // The delegate is declared as null first so the lambda body can refer to itself and
        // recurse.
        Action<BusinessModel, string, List<DataItem>> action = null;
        action = (business, ownerId, dataList) => {
            //1。数据项集合
            foreach (DataItem item in business.DataModels.Values) {
                if (item.OwnerId == ownerId) {
                    // A child whose Id is also a package key is added as that package, and the
                    // walk continues inside that package instead of the current one.
                    if (service.ProjectMode.ProjectBusiness.TryGetValue(item.Id, out var model)) {
                        dataList.Add(model);
                        action(model, model.Id, dataList);
                    } else {
                        dataList.Add(item);
                        action(business, item.Id, dataList);
                    }
                }
            }
            //2。映射集集合
            foreach (MapSetModel item in business.MapModels.Values) {
                if (item.OwnerId == ownerId) {
                    dataList.Add(item);
                }
            }
            //3。包集合
            foreach (BusinessModel item in service.ProjectMode.ProjectBusiness.Values) {
                if (item.OwnerId == ownerId) {
                    dataList.Add(item);
                    action(item, item.Id, dataList);
                }
            }
        };
        //1。【本项目】
        if (service.TryGetPackageOwner(dataId, out var pkg)) {
            if (service.ProjectMode.ProjectBusiness.TryGetValue(pkg.Id, out var business)) {
                action(business, dataId, childList);
            }
        }
        //2。【工程有关联的工程】
        if (childList.Count == 0) {
            // Auxiliary resources are walked only when the current project gave no children.
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    action(businessModel, dataId, childList);
                    if (childList.Count > 0) {
                        // break leaves only the inner loop; the remaining resource objects are
                        // still walked and append to the same list.
                        break;
                    }
                }
            }
        }
        //3。其实忽略【映射集中】我为E类型的关系记录
        if (childList.Count == 0) {
            foreach (var item in service.ProjectMode.ReferencedProject) {
                foreach (var loseItem in item.ProjectBusiness.Values) {
                    action(loseItem, dataId, childList);
                    if (childList.Count > 0) {
                        break;
                    }
                }
            }
        }
        if (childList.Count > 0) {
            // SortIndex order comes from TryGetIncrementIndex, so children appear in creation
            // order unless the index was changed later.
            childList.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));
            children = childList;
            return true;
        } else {
            children = null;
            return false;
        }
    }
    
    /// <summary>
    /// 外设资源导入的时候使用，实际效果和TryGetChildDataItemsByOwner一致
    /// </summary>
    /// <param name="service"></param>
    /// <param name="refProjectName"></param>
    /// <param name="dataName"></param>
    /// <param name="children"></param>
    /// <returns></returns>
    public static bool TryGetRefDataItemByName(this ICurrentService service,string refProjectName, string dataName, out List<DataItem> children) {
        // Returns every package, data item and map set whose Value equals dataName, limited to
        // auxiliary resources whose ResourceName or referenced projects whose ProjectName equals
        // refProjectName. Unlike TryGetAllDataItemsByOwner it does not recurse and matches on
        // name, not ownership.
        List<DataItem> childList = new List<DataItem>();
        Action<BusinessModel, string, List<DataItem>> action = (business,name, dataList) => {
            if (business.Value == name) {
                dataList.Add(business);
            }
            //1。数据项集合
            foreach (DataItem item in business.DataModels.Values) {
                if (item.Value == name) {
                    dataList.Add(item);
                }
            }
            //2。映射集集合
            foreach (MapSetModel item in business.MapModels.Values) {
                if (item.Value == name) {
                    dataList.Add(item);
                }
            }
        };
        //1。外设公共产品线
        foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
            if (resourceObject.ResourceName != refProjectName) continue;
            foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                action(businessModel, dataName, childList);
            }
        }
        //2。关联工程,可以是关联导入的数据。
        foreach (var item in service.ProjectMode.ReferencedProject) {
            if (item.ProjectService.ProjectName != refProjectName) continue;
            foreach (var loseItem in item.ProjectBusiness.Values) {
                action(loseItem, dataName, childList);
            }
        }
        if (childList.Count > 0) {
            childList.Sort((a, b) => a.SortIndex.CompareTo(b.SortIndex));
            children = childList;
            return true;
        } else {
            children = null;
            return false;
        }
    }
    
    /// <summary>
    /// 【尝试】找数据项的所有子数据项。【只从DataModel中查，不从MapModel中查，参见TryGetAllDataItemsByOwner】
    /// used for main frame tree below
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataId"></param>
    /// <param name="children"></param>
    /// <returns></returns>
    public static bool TryGetChildDataItemsByOwner(this ICurrentService service, string dataId, out List<DataItem> children) {
        // Returns the direct children of dataId: data items and map sets owned by it, plus
        // packages whose OwnerId is dataId. Auxiliary resources and then referenced projects are
        // tried only when the current project gives nothing, and the list is sorted by SortIndex.
        children = new List<DataItem>();
        //1。【本项目】
        bool isFound = false;
        foreach (var item in service.ProjectMode.ProjectBusiness.Values) {
            // isFound lets only the first package that has children contribute data items and map
            // sets, while owned packages are still picked up from every package in the loop.
            if (!isFound) {
                if (TryGetChildDataItemsByOwner(item, dataId, out var childList)) {
                    children.AddRange(childList);
                    isFound = true;
                }
            }
            if (item.OwnerId == dataId) {
                children.Add(item);
            }
        }
        //2。【工程有关联的工程】
        if (children.Count == 0) {
            foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                    if (!isFound) {
                        // Outside the current project the per-package lookup uses the owner cache
                        // index, which yields data items only, not map sets.
                        if (TryGetChildDataItemsByOwner(businessModel, dataId, out var childList,true)) {
                            children.AddRange(childList);
                            isFound = true;
                        }
                    }
                    if (businessModel.OwnerId == dataId) {
                        children.Add(businessModel);
                    }
                }
            }
        }
        //3。其实忽略【映射集中】我为E类型的关系记录
        if (children.Count == 0) {
            foreach (var item in service.ProjectMode.ReferencedProject) {
                foreach (var loseItem in item.ProjectBusiness.Values) {
                    if (!isFound) {
                        if (TryGetChildDataItemsByOwner(loseItem, dataId, out var childList,true)) {
                            children.AddRange(childList);
                            isFound = true;
                        }
                    }
                    if (loseItem.OwnerId == dataId) {
                        children.Add(loseItem);
                    }
                }
            }
        }
        if (children.Count > 0) {
            children.Sort((a,b)=>a.SortIndex.CompareTo(b.SortIndex));
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// 如果@dataId被Relations【引用】，则返回其引用的mapsets
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataId">数据Id</param>
    /// <param name="map"></param>
    /// <returns></returns>
    public static bool TryGetReferenceElements(this ICurrentService service,string dataId, out ElementItem[] elements) {
        // Searches only the current project: within each package, relations whose SourceId is
        // dataId lead to elements in that same package's map sets. The array is always non-null.
        List<ElementItem> lst = new List<ElementItem>();
        if (!string.IsNullOrEmpty(dataId)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (TryGetReferenceElements(businessModel, dataId,out var ellst)) {
                    lst.AddRange(ellst);
                }
            }
        }
        elements = lst.ToArray();
        return lst.Count>0;
    }


    /// <summary>
    /// 【尝试】根据一组SchemaIds获取对应的所有DataItem集合。
    /// used for MainFrameViewmodel.LoadAllDiagram
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemas">schemaIds</param>
    /// <param name="dataItems"></param>
    /// <param name="isExceptProfile"></param>
    /// <returns></returns>
    public static bool TryGetDataItemsBySchemas(this ICurrentService service, string[] schemas, out List<DataItem> dataItems, bool isExceptProfile=false) {
        // The filter accepts an item whose SchemaId generalizes from any requested schema.
        Func<DataItem, bool> func = (tmpData) =>{
            foreach (var item in schemas) {
                if (CustomizationExtend.IsGeneralizationFrom(tmpData.SchemaId, item)) {
                    return true;
                }
            }
            return false;
        };
        List<DataItem> lst = new List<DataItem>();
        // A null or empty schema list, or a missing ProjectMode, returns an empty list and false.
        if (schemas != null && schemas.Length != 0) {
            //过客
            if (service.ProjectMode != null) {
                List<string> copySchemas = new List<string>(schemas);
                if (copySchemas.Count > 0) {
                    //1。当前项目
                    foreach (var item in service.ProjectMode.ProjectBusiness.Values) {
                        if (func(item)) {
                            lst.Add(item);
                        }
                        foreach (DataItem data in item.DataModels.Values) {
                            if (func(data)) {
                                lst.Add(data);
                            }
                        }
                        foreach (var map in item.MapModels.Values) {
                            if (func(map)) {
                                lst.Add(map);
                            }
                        }
                    }
                    //2。外设资源库
                    if (!isExceptProfile) {
                        // Auxiliary resources are included unless isExceptProfile is set; packages
                        // that have an entry in the DataCacheService schema index are read through
                        // it instead of being scanned.
                        foreach (ResourceObject resourceObject in service.ProjectMode.AuxiliaryResources.Values) {
                            foreach (BusinessModel businessModel in resourceObject.BusinessModels) {
                                if (DataCacheService.Instance().SchemaDic.TryGetValue(businessModel.Id,out var schemaDic)) {
                                    foreach (KeyValuePair<string, List<string>> keyValuePair in schemaDic) {
                                        foreach (string s in schemas) {
                                            // For each indexed schema key only the first matching
                                            // requested schema is used, and the break at the end
                                            // stops the same id list from being added again for
                                            // another requested schema.
                                            if (CustomizationExtend.IsGeneralizationFrom(keyValuePair.Key, s)) {
                                                for (var i = 0; i < keyValuePair.Value.Count; i++) {
                                                    if (keyValuePair.Value[i] == businessModel.Id) {
                                                        lst.Add(businessModel);
                                                    }else if (businessModel.DataModels.TryGetValue(keyValuePair.Value[i], out DataItem item)) {
                                                        lst.Add(item);
                                                    } else if (businessModel.MapModels.TryGetValue(keyValuePair.Value[i], out var map)) {
                                                        lst.Add(map);
                                                    } else {
                                                        // Ids that no longer resolve to the package, a data
                                                        // item or a map set are pruned from the shared cache
                                                        // list, and i is stepped back so the next entry,
                                                        // which moved into this slot, is not skipped.
                                                        // Example: [a, b, c] with b stale removes b and then
                                                        // reads c at index 1.
                                                        keyValuePair.Value.RemoveAt(i);
                                                        i--;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    
                                } else {
                                    // Packages with no schema index fall back to the same full
                                    // scan used for the current project.
                                    if (func(businessModel)) {
                                        lst.Add(businessModel);
                                    }
                                    foreach (DataItem data in businessModel.DataModels.Values) {
                                        if (func(data)) {
                                            lst.Add(data);
                                        }
                                    }
                                    foreach (var map in businessModel.MapModels.Values) {
                                        if (func(map)) {
                                            lst.Add(map);
                                        }
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
        }
        dataItems = lst;
        return dataItems.Count>0;
    }
    #endregion

    #region 【尝试】在单个BusinessModel内查找
    /// <summary>
    /// 【尝试】在BusinessModel内根据Id获取DataItem（包括自身、数据项、映射集）
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    private static bool TryGetDataItem(this BusinessModel model, string id, out DataItem value) {
        // Within one package the id may match the package itself, a data item or a map set,
        // checked in that order; an empty id returns false.
        if (!string.IsNullOrEmpty(id)) {
            if (model.Id == id) {
                value = model;
                return true;
            }
            if (model.DataModels.TryGetValue(id, out var dataItem)) {
                value = dataItem;
                return true;
            }
            if (model.MapModels.TryGetValue(id, out var mapSet)) {
                value = mapSet;
                return true;
            }
        }
        value = null;
        return false;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内查找从属于dataId的子数据项
    /// </summary>
    /// <param name="model"></param>
    /// <param name="dataId"></param>
    /// <param name="children"></param>
    /// <param name="isExternal">外部数据走缓存索引</param>
    /// <returns></returns>
    private static bool TryGetChildDataItemsByOwner(this BusinessModel model, string dataId, out List<DataItem> children, bool isExternal = false) {
        // The direct path scans DataModels and MapModels for matching OwnerId. The external path
        // reads the DataCacheService owner index for this package, returns only ids still in
        // DataModels, and prunes stale ids from the cached list in place.
        children = new List<DataItem>();
        if (!string.IsNullOrEmpty(dataId)) {
            if (!isExternal) {
                foreach (DataItem item in model.DataModels.Values) {
                    if (item.OwnerId == dataId) {
                        children.Add(item);
                    }
                }
                foreach (MapSetModel item in model.MapModels.Values) {
                    if (item.OwnerId == dataId) {
                        children.Add(item);
                    }
                }
            } else {
                if (DataCacheService.Instance().OwnerDic.TryGetValue(model.Id, out var ownerDic)) {
                    if (ownerDic.TryGetValue(dataId, out var ids)) {
                        for (int i = 0; i < ids.Count; i++) {
                            if (model.DataModels.TryGetValue(ids[i], out var dataItem)) {
                                children.Add(dataItem);
                            } else {
                                ids.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
        }
        return children.Count > 0;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据SourceId寻找DataItem集合
    /// </summary>
    /// <param name="model"></param>
    /// <param name="sourceId"></param>
    /// <param name="dataItems"></param>
    /// <param name="isExternal">外部数据走缓存索引</param>
    /// <returns></returns>
    private static bool TryGetDataItemBySource(this BusinessModel model, string sourceId, out List<DataItem> dataItems, bool isExternal = false) {
        // Direct path scans DataModels by SourceId; the external path reads the source index and
        // prunes ids that are no longer stored, stepping the index back after each removal.
        dataItems = new List<DataItem>();
        if (!string.IsNullOrEmpty(sourceId)) {
            if (!isExternal) {
                foreach (DataItem item in model.DataModels.Values) {
                    if (item.SourceId == sourceId) {
                        dataItems.Add(item);
                    }
                }
            } else {
                if (DataCacheService.Instance().SourceDic.TryGetValue(model.Id, out var sourceDic)) {
                    if (sourceDic.TryGetValue(sourceId, out var ids)) {
                        for (int i = 0; i < ids.Count; i++) {
                            if (model.DataModels.TryGetValue(ids[i], out var dataItem)) {
                                dataItems.Add(dataItem);
                            } else {
                                ids.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
        }
        return dataItems.Count > 0;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据TargetId寻找DataItem集合
    /// </summary>
    /// <param name="model"></param>
    /// <param name="targetId"></param>
    /// <param name="dataItems"></param>
    /// <param name="isExternal">外部数据走缓存索引</param>
    /// <returns></returns>
    private static bool TryGetDataItemByTarget(this BusinessModel model, string targetId, out List<DataItem> dataItems, bool isExternal = false) {
        // Same as the source variant but on TargetId and the target index.
        dataItems = new List<DataItem>();
        if (!string.IsNullOrEmpty(targetId)) {
            if (!isExternal) {
                foreach (DataItem item in model.DataModels.Values) {
                    if (item.TargetId == targetId) {
                        dataItems.Add(item);
                    }
                }
            } else {
                if (DataCacheService.Instance().TargetDic.TryGetValue(model.Id, out var targetDic)) {
                    if (targetDic.TryGetValue(targetId, out var ids)) {
                        for (int i = 0; i < ids.Count; i++) {
                            if (model.DataModels.TryGetValue(ids[i], out var dataItem)) {
                                dataItems.Add(dataItem);
                            } else {
                                ids.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
        }
        return dataItems.Count > 0;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据Id获取ElementItem
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    private static bool TryGetElementItem(this BusinessModel model, string id, out ElementItem value) {
        // Elements live inside map sets, so every map set in the package is checked and the first
        // containing the id wins.
        if (!string.IsNullOrEmpty(id)) {
            foreach (MapSetModel mapSet in model.MapModels.Values) {
                if (mapSet.ElementModels.TryGetValue(id, out var element)) {
                    value = element;
                    return true;
                }
            }
        }
        value = null;
        return false;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据Id查找数据模型关系
    /// </summary>
    /// <param name="business"></param>
    /// <param name="id"></param>
    /// <param name="relation"></param>
    /// <returns></returns>
    private static bool TryGetDataRelationById(this BusinessModel business, string id, out DataRelation relation) {
        // A relation is found only by its exact dictionary key.
        if (!string.IsNullOrEmpty(id)) {
            if (business.Relations.TryGetValue(id, out var value)) {
                relation = value;
                return true;
            }
        }
        relation = null;
        return false;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据元素Id（Target）查找第一条数据模型关系
    /// </summary>
    /// <param name="model"></param>
    /// <param name="targetId"></param>
    /// <param name="relation"></param>
    /// <returns></returns>
    private static bool TryGetDataRelationByElementId(this BusinessModel model, string targetId, out DataRelation relation) {
        // Returns the first relation, in dictionary enumeration order, whose TargetId matches.
        relation = null;
        bool isOk = false;
        if (!string.IsNullOrEmpty(targetId)) {
            foreach (DataRelation item in model.Relations.Values) {
                if (item.TargetId == targetId) {
                    relation = item;
                    isOk = true;
                    break;
                }
            }
        }
        return isOk;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据Source查找DataRelation
    /// </summary>
    /// <param name="model"></param>
    /// <param name="sourceId"></param>
    /// <param name="relations"></param>
    /// <param name="isExternal">外部数据走缓存索引</param>
    /// <returns></returns>
    private static bool TryGetDataRelationBySource(this BusinessModel model, string sourceId, out List<DataRelation> relations, bool isExternal = false) {
        // Direct path scans Relations by SourceId; the external path reads the relation source
        // index and prunes ids no longer present in Relations.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(sourceId)) {
            if (!isExternal) {
                foreach (DataRelation item in model.Relations.Values) {
                    if (item.SourceId == sourceId) {
                        relations.Add(item);
                    }
                }
            } else {
                if (DataCacheService.Instance().RelationSourceDic.TryGetValue(model.Id, out var sourceDic)) {
                    if (sourceDic.TryGetValue(sourceId, out var ids)) {
                        for (int i = 0; i < ids.Count; i++) {
                            if (model.Relations.TryGetValue(ids[i], out var relation)) {
                                relations.Add(relation);
                            } else {
                                ids.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
        }
        return relations.Count > 0;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内根据Target查找DataRelation
    /// </summary>
    /// <param name="model"></param>
    /// <param name="targetId"></param>
    /// <param name="relations"></param>
    /// <param name="isExteral">外部数据走缓存索引</param>
    /// <returns></returns>
    private static bool TryGetDataRelationByTarget(this BusinessModel model, string targetId, out List<DataRelation> relations, bool isExteral = false) {
        // Target-side counterpart of TryGetDataRelationBySource, using the relation target index
        // on the external path.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(targetId)) {
            if (!isExteral) {
                foreach (DataRelation item in model.Relations.Values) {
                    if (item.TargetId == targetId) {
                        relations.Add(item);
                    }
                }
            } else {
                if (DataCacheService.Instance().RelationTargetDic.TryGetValue(model.Id, out var targetDic)) {
                    if (targetDic.TryGetValue(targetId, out var ids)) {
                        for (int i = 0; i < ids.Count; i++) {
                            if (model.Relations.TryGetValue(ids[i], out var relation)) {
                                relations.Add(relation);
                            } else {
                                ids.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }
            }
        }
        return relations.Count > 0;
    }

    /// <summary>
    /// 【尝试】在BusinessModel内查找引用dataId的可视元素
    /// </summary>
    /// <param name="model"></param>
    /// <param name="dataId"></param>
    /// <param name="elements"></param>
    /// <returns></returns>
    private static bool TryGetReferenceElements(this BusinessModel model, string dataId, out List<ElementItem> elements) {
        // The element must live in the same package as the relation; relations pointing to
        // elements in other packages are ignored.
        elements = new List<ElementItem>();
        if (!string.IsNullOrEmpty(dataId)) {
            foreach (DataRelation relation in model.Relations.Values) {
                if (relation.SourceId == dataId) {
                    if (TryGetElementItem(model, relation.TargetId, out var element)) {
                        elements.Add(element);
                    }
                }
            }
        }
        return elements.Count > 0;
    }
    #endregion


    #region 【尝试】获取数据项排序方法
    /// <summary>
    /// 尝试获取数据项排序字典
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemaSorted"></param>
    /// <returns></returns>
    public static bool TryGetSchemaSortValues(this ICurrentService service, out Dictionary<string, int> schemaSorted) {
        // Reads the "UAF" order dictionary from the node-order service, which must be a
        // NodeOrderFileResourceService; true only when that dictionary has entries.
        schemaSorted = (SingleApp.Instance().ResourceManager.NodeOrderFileResourceService as NodeOrderFileResourceService).GetOrderDic("UAF");
        return schemaSorted.Count > 0;
    }

    /// <summary>
    /// 【尝试】比较两个类型SchemaId
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemaIdA"></param>
    /// <param name="schemaIdB"></param>
    /// <param name="schemaSorted"></param>
    /// <returns></returns>
    public static int CompareSchemaAB(this ICurrentService service, string schemaIdA, string schemaIdB, Dictionary<string, int> schemaSorted = null) {
        // Ranks each schema id and compares the ranks. Ids in the order dictionary use their
        // stored rank. Otherwise the two fixed ids get -2 and -1, an id that is not a DiagramItems
        // entry gets 5000, and one that is a DiagramItems entry keeps the default -1. Example: A
        // ranked 3 and B unknown and not a diagram compare 3 to 5000, so A sorts first. If no
        // dictionary can be obtained, both stay -1 and the result is 0.
        var temp = schemaSorted;
        if (temp == null || temp.Count == 0) {
            TryGetSchemaSortValues(service, out temp);
        }

        int flagA = -1, flagB = -1;
        if (temp != null) {
            if (temp.ContainsKey(schemaIdA)) {
                flagA = temp[schemaIdA];
            }
            else {
                // 未定义的【虚线】置顶,此处偷巧【硬编码】,确实是个特例
                if (schemaIdA == "VIRTUALK-IND7-49BD-BFCA-AFD8D8326D9C") {
                    flagA = -2;
                }
                // 未定义的【超链接】置顶
                else if (schemaIdA == "Hyperlink-IND7-49BD-BFCA-AFD8D8326D9C") {
                    flagA = -1;
                }
                // 其余的,只能是自定义的图类型, 不认识的放最后------>SchemaId使用最大值,即自定义的图表示最大值
                else if (!service.DiagramMode.DiagramItems.Exists(o => o.Id == schemaIdA)) {
                    flagA = 5000;
                }
            }
            if (temp.ContainsKey(schemaIdB)) {
                flagB = temp[schemaIdB];
            }
            else {
                // 未定义的【虚线】置顶,此处偷巧【硬编码】,确实是个特例
                if (schemaIdB == "VIRTUALK-IND7-49BD-BFCA-AFD8D8326D9C") {
                    flagB = -2;
                }
                // 未定义的【超链接】置顶
                else if (schemaIdB == "Hyperlink-IND7-49BD-BFCA-AFD8D8326D9C") {
                    flagB = -1;
                }
                // 其余的,只能是自定义的图类型, 不认识的放最后------>SchemaId使用最大值,即自定义的图表示最大值
                else if (!service.DiagramMode.DiagramItems.Exists(o => o.Id == schemaIdB)) {
                    flagB = 5000;
                }
            }
        }
        return flagA.CompareTo(flagB);
    }

    /// <summary>
    /// 【尝试】比较两个类型SchemaId和Value
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemaIdA"></param>
    /// <param name="schemaIdB"></param>
    /// <param name="schemaValueA"></param>
    /// <param name="schemaValueB"></param>
    /// <param name="schemaSorted"></param>
    /// <returns></returns>
    public static int CompareSchemaAB(this ICurrentService service, string schemaIdA, string schemaIdB, string schemaValueA,
        string schemaValueB, Dictionary<string, int> schemaSorted = null) {
        
        //参数B，A顺序必须逆序
        int result = service.CompareSchemaAB(schemaIdB, schemaIdA, schemaSorted);
        // The schema comparison is called with B and A swapped, so a higher rank sorts first; ties
        // fall back to ascending Value. Example: ranks A=1 and B=2 give 2.CompareTo(1) = 1, so A
        // comes after B.
        if (result == 0)
        {
            result = schemaValueA.CompareTo(schemaValueB);
        }
        return result;
    }

    /// <summary>
    /// 【尝试】比较两个数据项,先比较类型,再比较值
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemaIdA"></param>
    /// <param name="schemaIdB"></param>
    /// <param name="sortIndexA"></param>
    /// <param name="sortIndexB"></param>
    /// <param name="schemaValueA"></param>
    /// <param name="schemaValueB"></param>
    /// <param name="schemaSorted"></param>
    /// <returns></returns>
    public static int CompareDataItemAB(this ICurrentService service, string schemaIdA, string schemaIdB, int sortIndexA,
        int sortIndexB, string schemaValueA, string schemaValueB, Dictionary<string, int> schemaSorted = null) {
        // Compares schema rank ascending (not swapped), then SortIndex, then Value, with null ids
        // and values treated as empty strings.
        int result = service.CompareSchemaAB(schemaIdA ?? "", schemaIdB ?? "", schemaSorted);
        if (result == 0) {
            result = sortIndexA.CompareTo(sortIndexB);
            if (result == 0) {
                result = (schemaValueA ?? "").CompareTo(schemaValueB ?? "");
            }
        }
        return result;
    }
    

    /// <summary>
    /// 【尝试】比较两个数据项,先比较类型,再比较值
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataItemA"></param>
    /// <param name="dataItemB"></param>
    /// <param name="schemaSorted"></param>
    /// <returns></returns>
    public static int CompareDataItemAB(this ICurrentService service, DataItem dataItemA, DataItem dataItemB, Dictionary<string, int> schemaSorted = null) {
        // Same tiers as the string overload, taking the SortIndex step from the pairwise overload
        // below and treating null values as empty.
        int result = service.CompareSchemaAB(dataItemA.SchemaId, dataItemB.SchemaId, schemaSorted);
        if (result == 0) {
            result = dataItemA.CompareDataItemAB(dataItemB);
            if (result == 0) {
                string valueA = dataItemA.Value ?? "";
                string valueB = dataItemB.Value ?? "";
                result = valueA.CompareTo(valueB);
            }
        }
        return result;
    }
    
    /// <summary>
    /// 【尝试】比较两个数据项的同级关系【vital】
    /// </summary>
    /// <param name="dataItemA"></param>
    /// <param name="dataItemB"></param>
    /// <returns></returns>
    public static int CompareDataItemAB(this DataItem dataItemA,DataItem dataItemB) {
        // Returns -1, 0 or 1 from SortIndex alone.
        return  dataItemA.SortIndex == dataItemB.SortIndex ? 0 :(dataItemA.SortIndex < dataItemB.SortIndex ? -1 : 1);
    } 
    
    #endregion

    #region 【尝试】删除元素(从模型层层面）后期移动到Service层
    /// <summary>
    /// 【尝试】删除节点
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <param name="elements"></param>
    /// <returns></returns>
    public static bool TryRemoveBusinessModel(this ICurrentService service, string id, out BusinessModel value, out ElementItem[] elements, out DataRelation[] relations) {
        // Removes a package only when it exists and has a non-null OwnerId. Relations whose Id,
        // SourceId or TargetId equals the package id are removed from every package, and elements
        // at their targets are removed too; then the package leaves ProjectBusiness. The owner
        // package is then cleaned again for the collected relations. The callback, gated by
        // SingleApp.IsTrigger, receives the package as both item and container and fires even when
        // nothing was removed.
        value = null;
        List<ElementItem> lst = new List<ElementItem>();
        List<DataRelation> relationsList = new List<DataRelation>();
        bool isOK = false;
        if (!string.IsNullOrEmpty(id) && service.ProjectMode.ProjectBusiness.ContainsKey(id)) {
            value = service.ProjectMode.ProjectBusiness[id];
        }

        if (value != null && value.OwnerId != null) {
            // The service-level TryRemoveDataRelations also posts an EventService notification.
            if (TryRemoveDataRelations(service, value.Id, out var lstRelation)) {
                relationsList.AddRange(lstRelation);
                //遍历所有的删除关系，删除关系涉及的数据删除
                foreach (var item in lstRelation) {
                    if (TryRemoveElementItem(service, item.TargetId, out var removedElements, false)) {
                        lst.AddRange(removedElements);
                    }
                }
            }
            // Data items and map sets held by the package are not removed one by one; they leave
            // with the package object.
            isOK = service.ProjectMode.ProjectBusiness.Remove(id);
            if (service.ProjectMode.ProjectBusiness.ContainsKey(value.OwnerId)) {
                // 为图移除dataItem的关联关系
                var owdPkg = service.ProjectMode.ProjectBusiness[value.OwnerId];
                if (owdPkg != null) {
                    if (owdPkg.TryRemoveDataRelations(id, out var relationsTmp)) {
                        relationsList.AddRange(relationsTmp);
                    }
                    //遍历所有的删除关系【上半部分删的是id作为源的，下面删的是Id作为目标的】，删除关系涉及的数据删除
                    foreach (var item in relationsList) {
                        if (owdPkg.TryRemoveElementItem(item.TargetId, out var removedElements,false)) {
                            lst.AddRange(removedElements);
                        }
                    }
                }
            }
            
        }
        elements = lst.ToArray();
        relations = relationsList.ToArray();
        if (SingleApp.IsTrigger) {
            // 【触发】
            SingleApp.RefreshRemoveDataItemAction?.Invoke(value, elements, relations,value);
        }
        return isOK;
    }
    
    /// <summary>
    /// 【尝试】删除映射集
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <param name="isRemoveALL">是否【层级删除】：依次删除，映射集对应的关系、关系寄生的数据</param>
    /// <returns></returns>
    public static bool TryRemoveMapSet(this ICurrentService service, string id, out MapSetModel value,out ElementItem[] elements, bool isRemoveALL=false) {
        // Walks the current project's packages in order. In each, relations referencing the id are
        // removed and elements targeted by all relations gathered so far are removed, then the map
        // set removal is tried; the walk stops at the package that held it. The removal callback
        // is gated by IsTrigger, and the EventService notification is posted on every call.
        value = null;
        elements = null;
        BusinessModel pkg = null;
        List<ElementItem> lst = new List<ElementItem>();
        List<DataRelation> relationsList = new List<DataRelation>();
        bool isOK = false;
        if (!string.IsNullOrEmpty(id)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveDataRelations(id, out var relations, "")) {
                    relationsList.AddRange(relations);
                }
                //遍历所有的删除关系，删除关系涉及的数据删除
                foreach (var item in relationsList) {
                    // relationsList grows across packages, so a later package is also asked to
                    // remove elements targeted by relations found in earlier ones.
                    if (businessModel.TryRemoveElementItem(item.TargetId, out var removedElements,false)) {
                        lst.AddRange(removedElements);
                    }
                }
                if (businessModel.TryRemoveMapSet(id, out value, isRemoveALL)){
                    pkg = businessModel;
                    isOK = true;
                    break;
                }
            }
            if (SingleApp.IsTrigger) {
                // 【触发】
                SingleApp.RefreshRemoveDataItemAction?.Invoke(value, lst.ToArray(), relationsList.ToArray(),pkg);
            }
        }
        elements = lst.ToArray();
        
        
        // 通知其它设计器，界面要动态修改
        EventService.Single().OnObjectChanged(null, "RemoveMapSet", id, "",null);
        return isOK;
    }
    
    /// <summary>
    /// 【尝试】删除映射集
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <param name="isRemoveALL">是否【层级删除】：依次删除，映射集对应的关系、关系寄生的数据</param>
    /// <returns></returns>
    public static bool TryRemoveMapSet(this BusinessModel model,string id, out MapSetModel value,bool isRemoveALL = false) {
        // Removes the map set and then the relations referencing each of its elements. With
        // isRemoveALL, the data items at those relations' sources are removed from this package
        // too, and each such removal also cascades its own relations and targeted elements.
        value = null;
        bool isOK = false;
        if (!string.IsNullOrEmpty(id)) {
            if (model.MapModels.TryGetValue(id, out var mapSet)) {
                value = mapSet;
                model.MapModels.Remove(id);
                isOK = true;
                //tips:被戕害对象：初步只可能是关系[是映射集元素]
                foreach (var item in mapSet.ElementModels.Values) {
                    if (model.TryRemoveDataRelations(item.Id, out var relations, "")) {
                        //遍历所有的删除关系，删除关系涉及的数据删除
                        if (isRemoveALL) {
                            foreach (var relation in relations) {
                                model.TryRemoveDataItem(relation.SourceId, out var data, out var eles, out var rels);
                            }
                        }
                    }
                }
                
            }
        }
        return isOK;
    }
    
    
    /// <summary>
    /// 【尝试】删除可视元素
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryRemoveElementItem(this ICurrentService service, string id, out ElementItem[] value, bool isRemoveALL=false) {
        // The first current-project package that removes the element stops the loop. The
        // EventService notification is posted even when nothing was found.
        List<ElementItem> lst = new List<ElementItem>();
        bool isOK = false;
        if (!string.IsNullOrEmpty(id)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveElementItem(id, out var values,isRemoveALL)) {
                    lst.AddRange(values);
                    isOK = true;
                    break;
                }
            }
        }
        value = lst.ToArray();
        
        // 通知其它设计器，界面要动态修改
        EventService.Single().OnObjectChanged(null, "RemoveElementItem", id, "",null);
        return isOK;
    }
    
    /// <summary>
    /// 【尝试】删除可视元素
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    public static bool TryRemoveElementItem(this BusinessModel model,string id, out ElementItem[] value, bool isRemoveALL = false) {
        // Removes the element and every element attached to it (AttachId equal to id) in the first
        // map set that holds any of them; only one level of attachment is followed.
        // BeforeRemoveElementAction runs while the elements are still in the map set. Relations
        // referencing the id are removed, and with isRemoveALL their source data items are removed
        // as well.
        List<ElementItem> lst = new List<ElementItem>();
        MapSetModel map = null;
        if (!string.IsNullOrEmpty(id)) {
            foreach (MapSetModel mapSet in model.MapModels.Values) {
                //删除element项，，， mapSet里面的element集合 + attach所有的子集
                foreach (ElementItem item in mapSet.ElementModels.Values) {
                    if (item.Id == id || item.AttachId == id) {
                        lst.Add(item);
                        map = mapSet;
                    }
                }
                if (map != null) SingleApp.BeforeRemoveElementAction?.Invoke(map);
                if (lst.Count > 0) {
                    foreach (var item in lst) {
                        mapSet.ElementModels.Remove(item.Id);
                    }
                    if (model.TryRemoveDataRelations(id, out var relations, "")) {
                        //遍历所有的删除关系，删除关系涉及的数据删除
                        if (isRemoveALL) {
                            foreach (var relation in relations) {
                                model.TryRemoveDataItem(relation.SourceId, out var data, out var eles, out var rels);
                            }
                        }
                    }
                    break;
                }
            }
        }
        value = lst.ToArray();
        // The removal callback fires only when something was removed, and receives the map set the
        // elements came from.
        if (lst.Count>0) {
            // 【触发】
            SingleApp.RefreshRemoveElementAction?.Invoke(value,map);
        }
        return lst.Count > 0;
    }

    /// <summary>
    /// 【尝试】删除属于元素【只有EA的几种元素有这个情况】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="elements"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryRemoveElementItemsBy(this ICurrentService service, string id, out List<ElementItem> elements, out List<DataRelation> relations) {
        // Delegates to TryRemoveElementsBy in each current-project package and stops at the first
        // that removed a "ref" relation; elements and relations then hold that package's results.
        // The EventService notification is posted on every call.
        elements = null;
        relations = null;
        bool isOK = false;
        if (!string.IsNullOrEmpty(id)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveElementsBy(id, out elements, out relations)) {
                    isOK = true;
                    break;
                }
            }
        }
        List<DataItem> lst = new List<DataItem>();
        foreach (var item in relations) {
            if (item.SourceId == id) {
                if (service.TryGetDataItem(item.TargetId, out var temp)) {
                    lst.Add(temp);
                }
            }
            else {
                if (service.TryGetDataItem(item.SourceId, out var temp)) {
                    lst.Add(temp);
                }
            }
        }
        
        
        // 通知其它设计器，界面要动态修改
        EventService.Single().OnObjectChanged(null, "RemoveElements", id, "",null);
        return isOK;
    }
    #endregion

    #region  刪除数据关系[供外部调用的是公共方法]
    /// <summary>
    /// 【尝试】根据【DataRelation.Id】删除或者Source或者target删除关系项。尝试删除直观感受上的【关系】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="idOrSourceIdOrTargetId"></param>
    /// <param name="value"></param>
    public static bool TryRemoveDataRelations(this ICurrentService service, string idOrSourceIdOrTargetId,out DataRelation[] value) {
        // Matches the argument against relation Id, SourceId and TargetId in every current-project
        // package, and each package posts its own removal callback. The EventService notification
        // is posted on every call.
        List<DataRelation> lst = new List<DataRelation>();
        if (!string.IsNullOrEmpty(idOrSourceIdOrTargetId)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveDataRelations(idOrSourceIdOrTargetId, out var values,"")) {
                    lst.AddRange(values);
                }
            }
        }
        value = lst.ToArray();
        
        // 通知其它设计器，界面要动态修改
        EventService.Single().OnObjectChanged(null, "RemoveDataRelations", idOrSourceIdOrTargetId, "",null);
        return lst.Count>0;
    }
    
    
    /// <summary>
    /// 【尝试】根据【DataRelation.Id】删除或者Source或者target删除【关系对象】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id">目前没有传，直接传的类型{SchmeId} 这种格式的数据</param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryRemoveDataRelations(this BusinessModel model,string idOrSourceIdOrTargetId, out List<DataRelation> relations, string relationType = "") {
        // With a non-empty relationType, only relations of that type are considered. Matches are
        // collected first and removed afterwards because a Dictionary cannot be changed during
        // enumeration.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(idOrSourceIdOrTargetId)) {
            foreach (var dataRelation in model.Relations.Values) {
                if (!string.IsNullOrEmpty(relationType)) {
                    if (dataRelation.RelationType != relationType) {
                        continue;
                    }
                }
                if (dataRelation.Id == idOrSourceIdOrTargetId  || dataRelation.SourceId == idOrSourceIdOrTargetId || dataRelation.TargetId == idOrSourceIdOrTargetId) {
                    relations.Add(dataRelation);
                }
            }
            foreach (var item in relations) {
                model.Relations.Remove(item.Id);
            }

        }
        // One removal callback per package, and only when that package lost relations.
        if (relations.Count>0) {
            // 【触发】
            SingleApp.RefreshRemoveRelationAction?.Invoke(relations.ToArray(),model);
        }
        return relations.Count > 0;
    }

    /// <summary>
    /// 【尝试】根据【DataRelation.Id】删除或者Source或者target删除【关系对象】动作
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryRemoveDataRelationById(this ICurrentService service, string id, out List<DataRelation> relations) {
        // Uses the same Id, SourceId or TargetId matching as TryRemoveDataRelations across
        // current-project packages, but posts no EventService notification.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(id)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveDataRelations(id, out var lstLocal,"")) {
                    relations.AddRange(lstLocal);
                }
            }
        }
        return relations.Count>0;
    }
    
    
    /// <summary>
    /// 【只管删就好】【尝试】根据【DataRelation.Id】删除或者Source或者target删除【关系对象】动作
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryRemoveDataRelationById(this BusinessModel model,string id, out DataRelation value) {
        // Removes by exact key only and fires no callback.
        value = null;
        if (!string.IsNullOrEmpty(id)) {
            if (model.Relations.TryGetValue(id, out var relation)) {
                value = relation;
                model.Relations.Remove(id);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 【尝试】根据sourceEled和属性值删除对应的关系。外部调用的【更新数据属性值方法会调用】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="sourceId"></param>
    /// <param name="value"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryRemoveDataRelationBy(this ICurrentService service,string sourceId, string value,out List<DataRelation> relations) {
        // Removes relations from sourceId whose Value equals the given property id; this is the
        // pair TrySetDataProperty clears before re-adding references. Both arguments must be
        // non-empty.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(sourceId)&& !string.IsNullOrEmpty(value)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveDataRelationBy(sourceId, value, out var relationsLocal)) {
                    relations.AddRange(relationsLocal);
                }
            }
        }
        return relations.Count>0;
    }
    
    /// <summary>
    /// 【尝试】根据sourceEled和属性值删除对应的关系(动作)
    /// </summary>
    /// <param name="service"></param>
    /// <param name="sourceId"></param>
    /// <param name="value"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    public static bool TryRemoveDataRelationBy(this BusinessModel model,string sourceId, string value,out List<DataRelation> relations) {
        // Matches on both SourceId and Value, so relations written by other properties of the same
        // source survive.
        relations = new List<DataRelation>();
        if (!string.IsNullOrEmpty(sourceId)&& !string.IsNullOrEmpty(value)) {
            foreach (DataRelation dataRelation in model.Relations.Values) {
                if (dataRelation.SourceId == sourceId && dataRelation.Value == value) {
                    relations.Add(dataRelation);
                }
            }

            foreach (var item in relations) {
                model.Relations.Remove(item.Id);
            }

            
        }
        if (relations.Any()) {
            // 【触发】
            SingleApp.RefreshRemoveRelationAction?.Invoke(relations.ToArray(),model);
            return true;
        }
        return false;
    }
    #endregion

    #region 【尝试】删除数据对象，包括数据项、映射集、关系对象

    /// <summary>
    /// 【尝试】删除数据项
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryRemoveDataItem(this ICurrentService service, string id, out DataItem value, out List<ElementItem> elements, out List<DataRelation> relations) {
        // The first current-project package holding the item removes it with its relations and
        // targeted elements. Afterwards, the item at the other end of each removed relation, the
        // owner, and the source and target of the removed item are revalidated. The EventService
        // notification is posted on every call.
        elements = null;
        relations = null;
        value = null;
        bool isOK = false;
        if (!string.IsNullOrEmpty(id)) {
            foreach (BusinessModel businessModel in service.ProjectMode.ProjectBusiness.Values) {
                if (businessModel.TryRemoveDataItem(id, out value, out elements, out relations)){
                    isOK = true;
                    // When the removed item's SourceId is a package key and the package removal
                    // found no elements, elements targeted by its relations are removed across the
                    // whole project instead.
                    if (!string.IsNullOrEmpty(value.SourceId) && service.ProjectMode.ProjectBusiness.ContainsKey(value.SourceId) && elements.Count == 0) {
                        foreach (var rela in relations) {
                            if (service.TryRemoveElementItem(rela.TargetId, out var eles)) {
                                elements.AddRange(eles);
                            }
                        }
                    }
                    break;
                }
            }
        }
        // -------------------------------------------
        var lst = new List<DataItem>();
        foreach (DataRelation item in relations) {
            if (item.SourceId == id) {
                if (service.TryGetDataItem(item.TargetId, out var temp)) {
                    lst.Add(temp);
                }
            }
            else {
                if (service.TryGetDataItem(item.SourceId, out var temp)) {
                    lst.Add(temp);
                }
            }
        }
        if (value != null) {
            if (service.TryGetDataItem(value.OwnerId, out var ownerItem)) {
                lst.Add(ownerItem);
            }
            if (!string.IsNullOrEmpty(value.SourceId) && !string.IsNullOrEmpty(value.TargetId)) {
                if (service.TryGetDataItem(value.SourceId, out var sourceItem)) {
                    lst.Add(sourceItem);
                }
                if (service.TryGetDataItem(value.TargetId, out var targetItem)) {
                    lst.Add(targetItem);
                }
            }
        }
        if (lst.Count>0) {
            ModelValidationService.Instance().ExcuteValidation(lst.ToArray());
        }
        // -------------------------------------------
        // 通知其它设计器，界面要动态修改
        EventService.Single().OnObjectChanged(null, "RemoveDataItem", id, "",null);
        return isOK;
    }
    #endregion

    #region 【尝试】删除数据项，[每个Busine都有删除方法，是本方法的回路处理]

    /// <summary>
    /// 【尝试】删除数据项
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool TryRemoveDataItem(this BusinessModel model, string id, out DataItem value, out List<ElementItem> elements, out List<DataRelation> relations) {
        // Only entries in DataModels are removed; packages and map sets are not handled here. Data
        // items owned by the removed item stay in DataModels. Relations of any type touching the
        // id are removed along with the elements they target, and the callback is gated by
        // SingleApp.IsTrigger.
        elements = new List<ElementItem>();
        relations = new List<DataRelation>();
        BusinessModel pkg = model;
        value = null;
        bool isOk = false;
        if (!string.IsNullOrEmpty(id)) {
            if (model.DataModels.TryGetValue(id, out var dataItem)) {
                value = dataItem;
                model.DataModels.Remove(id);
                isOk = true;
            }
            if (isOk) {
                if (model.TryRemoveDataRelations(id, out var relationsTmp)) {
                    relations.AddRange(relationsTmp);
                }
                foreach (var item in relations) {
                    if (model.TryRemoveElementItem(item.TargetId, out var removedElements,false)) {
                        elements.AddRange(removedElements);
                    }
                }

                if (SingleApp.IsTrigger) {
                    // 【触发】
                    SingleApp.RefreshRemoveDataItemAction?.Invoke(value, elements.ToArray(), relations.ToArray(),pkg);
                }
            }
        }
        return isOk;
    }

    #endregion

    #region  【尝试】移除元素，[删除外部元素的功能。目前内部没有用到]
    /// <summary>
    /// 【尝试】移除元素
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="elements"></param>
    /// <param name="relations"></param>
    public static bool TryRemoveElementsBy(this BusinessModel model, string id, out List<ElementItem> elements, out List<DataRelation> relations) {
        // Removes only "ref" relations and their elements. Returns true when any "ref" relation
        // was removed.
        elements = new List<ElementItem>();
        relations = new List<DataRelation>();
        BusinessModel pkg = model;
        bool isOk = false;
        if (!string.IsNullOrEmpty(id)) {
            // The id must be a data item of this package. The item itself stays, so the callback
            // is invoked with a null item.
            if (model.DataModels.ContainsKey(id)) {
                if (model.TryRemoveDataRelations(id, out var relationsTmp,"ref")) {
                    relations.AddRange(relationsTmp);
                    isOk = true;
                }

                foreach (var item in relations) {
                    if (model.TryRemoveElementItem(item.TargetId, out var removedElements,false)) {
                        elements.AddRange(removedElements);
                    }
                }

                if (SingleApp.IsTrigger) {
                    // 【触发】
                    SingleApp.RefreshRemoveDataItemAction?.Invoke(null, elements.ToArray(), relations.ToArray(),pkg);
                }
            }
        }
        return isOk;
    }
    #endregion

    #region 【尝试】弹出数据[方法的短点，直接调用]，将关系数据移除的函数
    /// <summary>
    /// 【尝试】弹出数据。数据从这个BusinessModel【移出】,，待外面函数填充到 其余BusinessModel中
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id"></param>
    /// <param name="ownerId"></param>
    /// <param name="datas"></param>
    /// <param name="relations"></param>
    /// <param name="mapsets"></param>
    /// <param name="targetelements"></param>
    /// <returns></returns>
    public static bool TryPopDataItemChildren(this BusinessModel model,string id, string newOwnerId, out DataItem[] datas, out DataRelation[] relations, out MapSetModel[] mapsets) {
        // Detaches an item and its whole subtree from this package so the caller can store them in
        // another. Descendants are found by OwnerId recursively, and along the way the relations
        // sourced at each moved item and the map sets owned by any of them are collected. All
        // three groups are removed only after the walk. If the id is not a data item here,
        // everything stays and false is returned.
        datas = null;
        relations = null;
        mapsets = null;
        bool isOk = false;
        List<DataItem> dataList = new List<DataItem>();
        List<DataRelation> relationList = new List<DataRelation>();
        List<MapSetModel> mapsetList = new List<MapSetModel>();
        //只往下遍历孩子
        Action<string> action = null;
        // The delegate is assigned after declaration so it can call itself for each child found.
        action = (ownerId) => {
            //遍历数据项集合
            foreach (DataItem data in model.DataModels.Values) {
                if (data.OwnerId == ownerId) {
                    dataList.Add(data);
                    //遍历数据关系集合
                    relationList.AddRange(model.Relations.Values.Where(o => o.SourceId == data.Id));
                    action(data.Id);
                }
            }
            //遍历映射集集合
            foreach (MapSetModel item in model.MapModels.Values) {
                if (item.OwnerId == ownerId) {
                    mapsetList.Add(item);
                }
            }
        };
        //遍历各个集合
        if (!string.IsNullOrEmpty(id)) {
            if (model.DataModels.TryGetValue(id, out var data)) {
                // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                // 【此处只有这一次记录数据从owner父级移动了】
                data.OwnerId = newOwnerId;
                // Only the root's OwnerId is rewritten; descendants keep pointing at their moved
                // parents, so the subtree stays consistent after the move.
                dataList.Add(data);
                //遍历数据关系集合
                relationList.AddRange(model.Relations.Values.Where(o => o.SourceId == data.Id));
                action(id);
                isOk = true;
            }
        }
        //遍历完set回各个集合
        foreach (var item in dataList) {
            // Removal is deferred to this point so the recursive walk never changes the
            // dictionaries it is enumerating.
            model.DataModels.Remove(item.Id);
        }
        foreach (var item in relationList) {
            model.Relations.Remove(item.Id);
        }
        foreach (var item in mapsetList) {
            model.MapModels.Remove(item.Id);
        }
        datas = dataList.ToArray();
        relations = relationList.ToArray();
        mapsets = mapsetList.ToArray();
        return isOk;
    }
    
    /// <summary>
    /// 【优先级更高】【尝试】弹出数据。数据从这个BusinessModel【移出】（不会同时将关系一起移动，单个数据项的移出）
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id"></param>
    /// <param name="ownerId"></param>
    /// <param name="data"></param>
    /// <param name="targetelements"></param>
    /// <returns></returns>
    [Obsolete]
    private static bool TryPopDataItem(this BusinessModel model,string id, string ownerId, out DataItem data,out DataRelation[] relations) {
        // Rewrites OwnerId and removes only the single data item; its relations and children stay,
        // and the relations output stays null.
        data = null;
        relations = null;
        List<DataRelation> lst = new List<DataRelation>();
        bool isOk = false;
        if (!string.IsNullOrEmpty(id)) {
            if (model.DataModels.TryGetValue(id, out data)) {
                // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                // 【此处只有这一次记录数据从owner父级移动了】
                data.OwnerId = ownerId;
                model.DataModels.Remove(id);
                isOk = true;
            }
        }
        return isOk;
    }
    
    /// <summary>
    /// （重载）【尝试】弹出数据。数据从这个BusinessModel【移出】,，待外面函数填充到 其余BusinessModel中。独属新的映射集的剪切逻辑
    /// </summary>
    /// <param name="model"></param>
    /// <param name="id">映射集pkg的Id</param>
    /// <param name="ownerId"></param>
    /// <param name="map"></param>
    /// <param name="targetelements"></param>
    /// <returns></returns>
    private static bool TryPopMapset(this BusinessModel model, string id, string ownerId, out MapSetModel map, out DataRelation[] relations) {
        // Rewrites the map set's OwnerId, removes it, and removes the relations whose SourceId is
        // the map set so the caller can re-add them in the destination package. Elements move with
        // the map set object itself.
        map = null;
        List<DataRelation> lst = new List<DataRelation>();
        if (!string.IsNullOrEmpty(id)) {
            if (model.MapModels.TryGetValue(id, out var map1)) {
                // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                // 此处有一次数据记录：记录原来的owner
                map1.OwnerId = ownerId;
                map = map1;
                //Tips:是否需要修改关系节点的OwnerId，暂时不需要修改，【关系存储的区域是在目标包】里存储元素地址。
                model.MapModels.Remove(id);
            }
            if (map != null) {
                foreach (DataRelation item in model.Relations.Values) {
                    if (item.SourceId == map.Id) {
                        lst.Add(item);
                    }
                }
                //这个要不要记录？只要工程还在，就可以找回来
                //应该从关系存储的位置上删除，被使用过的已处理数据项上不应该再存储关系信息：原因Busness和Data后期的junction已经分离
                foreach (var item in lst) {
                    model.Relations.Remove(item.Id);
                }
            }
        }
        relations = lst.ToArray();
        return map != null;
    }

    /// <summary>
    /// 【尝试】弹出数据。数据从这个BusinessModel【移出】,，待外面函数填充到 其余BusinessModel中
    /// </summary>
    /// <param name="model"></param>
    /// <param name="targetId"></param>
    /// <param name="ownerId"></param>
    /// <param name="relations"></param>
    /// <returns></returns>
    [Obsolete]
    private static bool TryPopRelation(this BusinessModel model,string targetId, string ownerId, out List<DataRelation> relations) {
        // Rewrites OwnerId on every relation targeting targetId, then removes them from this
        // package; true only when at least one was removed.
        relations = new List<DataRelation>();
        bool isOk = false;
        if (!string.IsNullOrEmpty(targetId)) {
            foreach (DataRelation dataRelation in model.Relations.Values) {
                if (dataRelation.TargetId == targetId) {
                    // ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- ------- -------
                    // owner的路径【此处还需要做处理】
                    dataRelation.OwnerId = ownerId;
                    relations.Add(dataRelation);
                }
            }

            foreach (DataRelation item in relations) {
                model.Relations.Remove(item.Id);
                isOk = true;
            }
        }
        return isOk;
    }
    #endregion

    #region 【尝试】修改用户Img缓冲区
    /// <summary>
    /// 修改Img。【addorupdate】 or remove
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="img"></param>
    /// <returns></returns>
    public static bool ModifyImage(this ICurrentService service, string id,byte[] img) {
        // A null image removes the entry, and any other value adds or replaces it. The callback
        // always fires with the previous image, which is null when there was none. The result is
        // always true.
        service.ProjectMode.ProjectImages.TryGetValue(id, out var oldValue);
        if (img == null) {
            service.ProjectMode.ProjectImages.Remove(id);
        }
        else {
            service.ProjectMode.ProjectImages[id] = img;
        }
        SingleApp.RefreshUpdateImageAction?.Invoke(id,img,oldValue);
        return true;
    }
    #endregion


    #region 【尝试】获取【数据项】分类
    /// <summary>
    /// 【尝试】获取数据项的类型
    /// </summary>
    /// <param name="service"></param>
    /// <param name="typeId">类型Id</param>
    /// <returns></returns>
    public static MetaDataType GetInheritedDataType(this ICurrentService service, string typeId) {
        // Follows the first data item sourced at typeId whose schema generalizes from
        // Generalization. A target among the fixed ids maps directly to a primitive kind; any
        // other target is followed recursively. Because every switch branch returns, only the
        // first such item is followed. When nothing matches, Default is returned.
        if (service.TryGetDataItemBySource(typeId, out var items)) {
            foreach (DataItem item in items) {
                if (!CustomizationExtend.IsGeneralizationFrom(item.SchemaId,
                        CustomizationExtend.ToSchemaId("Generalization"))) continue;
                switch (item.TargetId) {
                    case "f9739d2e-8103-52ef-ac5f-de7689090328":
                    case "4a3fac80-36b0-fa96-538a-c11c0d16562b":
                        return MetaDataType.String;
                    case "b14bd0d2-091a-a84e-5dab-f0c8735ce864":
                    case "fe2432d6-8260-091a-1efa-f466da8450c2":
                        return MetaDataType.Boolean;
                    case "fcc69966-b119-4747-f3fe-bb0d74868068":
                    case "b232c542-51dd-0319-d6c7-acaef07e9b71":
                        return MetaDataType.Int;
                    case "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2":
                    case "5eca90b6-09a5-0d98-49fe-b11656942fe2":
                        return MetaDataType.Float;
                    case "67ff58ce-5b5f-c050-c130-ef2b33ae074e":
                        return MetaDataType.DataItem;
                    case "7d7a156a-f869-3c8d-8716-fd1d3d479f54":
                        return MetaDataType.Enum;
                    default:
                        return service.GetInheritedDataType(item.TargetId);
                }
            }
        }
        return MetaDataType.Default;
    }

    /// <summary>
    /// 【尝试】获取句柄官Schema
    /// </summary>
    /// <param name="service"></param>
    /// <param name="schemaId"></param>
    /// <returns></returns>
    public static DataCategory GetDataItemCategory(this ICurrentService service, string schemaId) {
        // Classifies a schema from its metaclass. A metaclass whose generalization set contains
        // the Diagram schema id is a diagram, refined by a custom diagram's MetaType; otherwise a
        // relationship metaclass gives COMMON_Relation and anything else COMMON_Property. A null
        // metaclass, a missing generalization entry or a failed split gives UNION_Primitive. The
        // casts require the service to be a CurrentService.
        if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(service, schemaId,out var metaClass,out var stereotypes)) {
            if (metaClass != null && (service as CurrentService).GeneralizationRelations.ContainsKey(metaClass.Id)) {
                if ((service as CurrentService).GeneralizationRelations[metaClass.Id].Contains(service.SchemaMode.SchemaDatas.Find(o=>o.Name=="Diagram")?.Id)) {
                    if (MetaDiagramExtend.TryGetCustomDiagram(service, schemaId, out var dia)) {
                        // An unrecognised MetaType, or a diagram with no custom definition, falls
                        // back to COMMON_Diagram.
                        if (dia.MetaType == "DiagramTable") {
                            return DataCategory.COMMON_Table;
                        } else if (dia.MetaType == "DiagramMatrix") {
                            return DataCategory.COMMON_Matrix;
                        } else if (dia.MetaType == "DiagramRelationMap") {
                            return DataCategory.COMMON_RelationMap;
                        } else if (dia.MetaType == "DiagramReport") {
                            return DataCategory.COMMON_Report;
                        } else if (dia.MetaType == "DiagramGantt") {
                            return DataCategory.COMMON_Gantt;
                        } else {
                            return DataCategory.COMMON_Diagram;
                        }
                    }
                    return DataCategory.COMMON_Diagram;
                }
                if (SchemaExtends.IsRelationShip(service, metaClass.Id)) {
                    return DataCategory.COMMON_Relation;
                } 
                return DataCategory.COMMON_Property;

            }
            return DataCategory.UNION_Primitive;
        }
        return DataCategory.UNION_Primitive;
    }
    #endregion

    #region 【尝试】操作数据项的  AllName属性，名称特性
    /// <summary>
    /// 获取全限定名
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public static string QualifiedName(this ICurrentService service ,string id) {
        // Builds a "::"-joined path by walking OwnerId upward from the item, prepending each
        // Value, until the project Key is reached. The project name is prepended only when the
        // walk reaches that Key. Example: item "Block1" owned by package "Model" whose owner is
        // the Key gives "ProjName::Model::Block1". The walk also stops when an item owns itself or
        // a lookup fails, and then the project name is left out. With no ProjectMode the result is
        // empty.
        if (service.ProjectMode == null) return string.Empty;
        string ProjId = service.ProjectMode.ProjectService.Key;
        string objId=id;
        List<string> lst = new List<string>();
        while (ProjId!=objId) {
            if(TryGetDataItem(service,objId,out var dataItem)) {
                lst.Insert(0, dataItem.Value);
                if (dataItem.OwnerId == objId) {
                    break;
                }
                objId = dataItem.OwnerId;
            } else {
                break;
            }
        }
        if (ProjId == objId) {
            lst.Insert(0, service.ProjectMode.ProjectService.ProjectName);
        }
        return String.Join("::", lst.ToArray());
    }

    /// <summary>
    /// 【尝试】设置被被代理的DataItem的全限定名
    /// 设置名称时点击OK按钮
    /// 设置属性的时候保存。
    /// 给一个DataItem设置全限定名。如果设置成功，则父级工程的OwnerId属性更改完毕
    /// </summary>
    /// <param name="service"></param>
    /// <param name="id"></param>
    /// <param name="newOwnerId"></param>
    /// <returns></returns>
    [Obsolete]
    public static bool SetQualifiedName(this ICurrentService service,string id, string newOwnerId) {
        // Always returns false and changes nothing.
        bool isOk = false;
        return isOk;
    }
    #endregion
    
    #region DataItem/MataSet/Relation从属关系设置
    /// <summary>
    /// 【尝试】获取被代理的DataItem的属性
    /// 传过来的@propertyId 是属性的metaclassId
    /// 【没有属性的就自动填充一个】
    /// </summary>
    /// <param name="service"></param>
    /// <param name="dataItem"></param>
    /// <param name="propertyIdOrName"></param>
    /// <param name="dataProperty"></param>
    /// <returns></returns>
    public static bool TryGetDataProperty(this ICurrentService service, DataItem dataItem, string propertyIdOrName, out DataProperty dataProperty, bool isAutoFill = false) {
        // Finds a property by exact SchemaId first, then through the service's PropertySchemaDic,
        // which maps a key to a comma-separated list of property schema ids; the first property
        // with any of those ids wins. With isAutoFill, the item's inherent schema properties are
        // searched by Id or Name. When the item lacks that property, a new Normal property with a
        // null Value is appended to the item. The cast requires a CurrentService.
        dataProperty = null;
        if (dataItem == null) return false;
        if (string.IsNullOrEmpty(propertyIdOrName)) return false;
        dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == propertyIdOrName);
        if (dataProperty == null) {
            if((service as CurrentService).PropertySchemaDic.TryGetValue(propertyIdOrName, out var tmpId)) {
                dataProperty = dataItem.DataProperties.FirstOrDefault(o => tmpId.Split(',').Contains(o.SchemaId));
            }
            //要求自己填充
            if (isAutoFill) {
                if (dataProperty == null) {
                    if (SchemaExtends.TryGetInherentSchemaProperty(service, dataItem.SchemaId, out var pros)) {
                        SchemaPropertyItem schemaPro = pros.Find(o => o.Id == propertyIdOrName || o.Name == propertyIdOrName);
                        if (schemaPro != null) {
                            // Matching by Name can resolve to a schema property id different from
                            // the argument, so the item is checked again for that id before
                            // anything is created.
                            dataProperty = dataItem.DataProperties.FirstOrDefault(o => o.SchemaId == schemaPro.Id);
                            if (dataProperty == null) {
                                dataProperty = new DataProperty() {
                                    Id = Guid.NewGuid().ToString(),
                                    SchemaId = schemaPro.Id,
                                    OwnerId = dataItem.Id,
                                    State = (int)DataItemState.Normal,
                                    Value = null,
                                };
                                dataItem.DataProperties.Add(dataProperty);
                            }
                        }
                    }
                }
            }
        }
        return dataProperty != null;
    }
    #endregion
}
