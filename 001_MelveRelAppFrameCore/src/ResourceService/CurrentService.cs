/*
 * Holds the current working models and builds lookup caches from the data models inside projects.
 * The Init methods go through a project's business models and sort each data model by its schema
 * id. Matching items become schema data items, "extension" or "generalization" schema relations,
 * or customization items, and they are appended to the current SchemaMode and CustomizationMode
 * lists unless an item with the same id is already there. FillDicData then indexes those items
 * into shared dictionaries: property names to ids, each schema's reachable relation targets, what
 * each type may own, and the types allowed at each end of a relation. SchemaMode and
 * CustomizationMode are read by every Init and Remove method, so they must be set through
 * ChangeSchema and ChangeCustomization first.
 */
using MelveRel.AppFrame.Core.DevTools.Utils;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Serilog;
using System.Security;
using CustomizationMode = MelveRel.AppFrame.Interface.CustomizationMode;

namespace MelveRel.AppFrame.Core.ResourceService
{
    /// <summary>
    /// Service that keeps the current modes and the caches derived from them. All the caches are
    /// filled incrementally and are only ever added to, never cleared by this class.
    /// </summary>
    [SecurityCritical]
    public sealed class CurrentService : ICurrentService
    {
        /// <summary>
        /// Creates the five caches empty. OrderDic and every mode property stay null until
        /// something assigns them.
        /// </summary>
        public CurrentService()
        {
            CreatedDic = new Dictionary<string, HashSet<string>>();
            GeneralizationRelations = new Dictionary<string, HashSet<string>>();
            ConnectSourceDic = new Dictionary<string, HashSet<string>>();
            ConnectTargetDic = new Dictionary<string, HashSet<string>>();
            PropertySchemaDic = new Dictionary<string, string>();
        }

        /// <summary>
        /// 继承关系集合
        /// </summary>
        internal Dictionary<string, HashSet<string>> GeneralizationRelations { get; private set; }

        /// <summary>
        /// 在缓存Creat中每个读取ct--->(cr1,cr2....),那么有(ct1,ct)、（ct2，ct）、（cr1，ct）、（cr2，ct）
        /// </summary>
        internal Dictionary<string, HashSet<string>> CreatedDic { get; private set; }

        /// <summary>
        /// 有关系时，sourcinId
        /// </summary>
        internal Dictionary<string, HashSet<string>> ConnectSourceDic { get; private set; }

        /// <summary>
        /// 有关系时，targetId
        /// </summary>
        internal Dictionary<string, HashSet<string>> ConnectTargetDic { get; private set; }

        /// <summary>
        /// 属性对应的Id，name|guid
        /// </summary>
        internal Dictionary<string, string> PropertySchemaDic { get; private set; }

        /// <summary>
        /// 元素ID--》序号
        /// </summary>
        internal Dictionary<string, int> OrderDic { get; set; }


        /// <summary>
        /// Loads the shared elements of every auxiliary project with isExtra set to false, so the
        /// caches are not touched here; InitCache later indexes the complete lists instead.
        /// </summary>
        internal void InitDefaultElements()
        {
            var list = (SingleApp.Instance().ResourceManager as _IResourceManagerService).AuxiliaryResourcesService.AuxiliaryProjects;
            foreach (var project in list)
            {
                InitExtraElements(project, false);
            }
        }

        /// <summary>
        /// Imports schema items, relations and customizations from the shared business models of
        /// another project. With isExtra true, only the newly added items are indexed into the
        /// caches right away.
        /// </summary>
        internal void InitExtraElements(ProjectInstance instance, bool isExtra = true)
        {
            // True when the business model with this id, or any model up its OwnerId chain, has
            // bit 2 set in State. For example, a model with State 0 whose owner has State 3 counts
            // as shared. The walk stops with false once an id is not found in the list.
            bool IsShared(string ownerId, List<BusinessModel> allBusiness)
            {
                var parent = allBusiness.Find(o => o.Id == ownerId);
                if (parent != null)
                {
                    if ((parent.State & 2) == 2)
                    {
                        return true;
                    }

                    return IsShared(parent.OwnerId, allBusiness);
                }

                return false;
            }

            try
            {
                // The first pass handles schema data and relations. Relations are added to
                // SchemaMode at once, but schema data is gathered first, so FillDicData runs after
                // every relation of this project is in place and can follow them in
                // GeneralizationRelations.
                var businessList = instance.ProjectBusiness.Values.ToList();
                List<SchemaDataItem> schemaDatas = new List<SchemaDataItem>();
                foreach (var business in businessList)
                {
                    if (!IsShared(business.Id, businessList)) continue;
                    foreach (var data in business.DataModels.Values)
                    {
                        if (data.SchemaId == "bc203a52-f47b-915c-8fbe-fd54b8c59a71")
                        {
                            // Ids already present, from an earlier project or an earlier call, are
                            // skipped, so calling this again for the same project adds nothing
                            // twice.
                            if (!SchemaMode.SchemaDatas.Exists(o => o.Id == data.Id))
                                schemaDatas.Add(CreateSchemaData(data, business, instance));
                        }
                        else if (data.SchemaId == "202e9c2a-f16b-4582-77d1-fa72bddf4a55")
                        {
                            if (!SchemaMode.SchemaRelations.Exists(o => o.Id == data.Id))
                                SchemaMode.SchemaRelations.Add(CreateSchemaRelation(data, "extension",
                                    instance.ProjectService.Key));
                        }
                        else if (data.SchemaId == "991a286f-3462-5d5c-400c-218e7883355f")
                        {
                            if (!SchemaMode.SchemaRelations.Exists(o => o.Id == data.Id))
                                SchemaMode.SchemaRelations.Add(CreateSchemaRelation(data, "generalization",
                                    instance.ProjectService.Key));
                        }
                    }
                }

                if (schemaDatas.Count > 0)
                {
                    SchemaMode.SchemaDatas.AddRange(schemaDatas);
                    if (isExtra)
                    {
                        FillDicData(schemaDatas);
                    }
                }

                // The second pass builds customizations after all schema data from the first pass
                // has been added.
                List<CustomizationItem> customizations = new List<CustomizationItem>();
                foreach (var business in businessList)
                {
                    if (!IsShared(business.Id, businessList)) continue;
                    foreach (var data in business.DataModels.Values)
                    {
                        if (data.SchemaId == "901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a")
                        {
                            if (!CustomizationMode.Customizations.Exists(o => o.Id == data.Id))
                            {
                                var customization = CreateCustomizationItemBy(data, business);
                                // A customization whose data properties give no
                                // CustomizationTarget value is dropped. FillDicData indexes
                                // CustomizationTarget[0].
                                if (customization.CustomizationTarget != null)
                                    customizations.Add(customization);
                            }
                        }
                    }
                }

                if (customizations.Count > 0)
                {
                    CustomizationMode.Customizations.AddRange(customizations);
                    if (isExtra)
                    {
                        FillDicData(customizations);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the import. Items already added to the mode lists stay there,
                // and the error is logged with the project file path.
                Log.Error("初始化" + instance.ProjectService.FilePath + "异常", e);
            }
        }

        /// <summary>
        /// Same import as InitExtraElements, but it takes every business model of the project
        /// without the shared-state filter. ChangeProject calls it for the project being made
        /// current.
        /// </summary>
        internal void InitSelfElements(ProjectInstance instance, bool isExtra = true)
        {
            try
            {
                var businessList = instance.ProjectBusiness.Values.ToList();
                List<SchemaDataItem> schemaDatas = new List<SchemaDataItem>();
                foreach (var business in businessList)
                {
                    foreach (var data in business.DataModels.Values)
                    {
                        if (data.SchemaId == "bc203a52-f47b-915c-8fbe-fd54b8c59a71")
                        {
                            if (!SchemaMode.SchemaDatas.Exists(o => o.Id == data.Id)) schemaDatas.Add(CreateSchemaData(data, business, instance));
                        }
                        else if (data.SchemaId == "202e9c2a-f16b-4582-77d1-fa72bddf4a55")
                        {
                            if (!SchemaMode.SchemaRelations.Exists(o => o.Id == data.Id)) SchemaMode.SchemaRelations.Add(CreateSchemaRelation(data, "extension", instance.ProjectService.Key));
                        }
                        else if (data.SchemaId == "991a286f-3462-5d5c-400c-218e7883355f")
                        {
                            if (!SchemaMode.SchemaRelations.Exists(o => o.Id == data.Id)) SchemaMode.SchemaRelations.Add(CreateSchemaRelation(data, "generalization", instance.ProjectService.Key));
                        }
                    }
                }
                if (schemaDatas.Count > 0)
                {
                    SchemaMode.SchemaDatas.AddRange(schemaDatas);
                    if (isExtra)
                    {
                        FillDicData(schemaDatas);
                    }
                }

                List<CustomizationItem> customizations = new List<CustomizationItem>();
                foreach (var business in businessList)
                {
                    foreach (var data in business.DataModels.Values)
                    {
                        if (data.SchemaId == "901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a")
                        {
                            if (!CustomizationMode.Customizations.Exists(o => o.Id == data.Id))
                            {
                                var customization = CreateCustomizationItemBy(data, business);
                                if (customization.CustomizationTarget != null)
                                    customizations.Add(customization);
                            }
                        }
                    }
                }
                if (customizations.Count > 0)
                {
                    CustomizationMode.Customizations.AddRange(customizations);
                    if (isExtra)
                    {
                        FillDicData(customizations);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("初始化" + instance.ProjectService.FilePath + "异常", e);
            }
        }

        /// <summary>
        /// Takes the items of the given business models back out of the mode lists by id.
        /// </summary>
        internal void RemoveExtraElements(List<BusinessModel> businessModels)
        {
            try
            {
                foreach (var business in businessModels)
                {
                    foreach (var data in business.DataModels.Values)
                    {
                        // Every data model whose schema id is not the schema-data one is removed
                        // from SchemaRelations by id; ids that are not there simply remove
                        // nothing.
                        if (data.SchemaId == "bc203a52-f47b-915c-8fbe-fd54b8c59a71")
                        {
                            SchemaMode.SchemaDatas.RemoveAll(o => o.Id == data.Id);
                        }
                        else
                        {
                            SchemaMode.SchemaRelations.RemoveAll(o => o.Id == data.Id);
                        }
                    }
                }

                // The cache dictionaries are left as they are; only the mode lists shrink.
                foreach (var business in businessModels)
                {
                    foreach (var data in business.DataModels.Values)
                    {
                        if (data.SchemaId == "901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a")
                        {
                            CustomizationMode.Customizations.RemoveAll(o => o.Id == data.Id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("移除额外资源异常", e);
            }
        }

        /// <summary>
        /// Indexes the complete current schema and customization lists, then initializes model
        /// validation. Items already indexed are indexed again, so their ids are appended a second
        /// time to PropertySchemaDic.
        /// </summary>
        internal void InitCache()
        {
            FillDicData(SchemaMode.SchemaDatas);
            FillDicData(CustomizationMode.Customizations);
            ModelValidationService.Instance().Init();
        }

        #region ChangeMode

        /// <summary>
        /// The current modes, each swapped as a whole by its Change method below; none of those
        /// methods rebuilds the caches except ChangeProject.
        /// </summary>
        public SchemaModelItem SchemaMode { get; private set; }
        public PerspectiveMode PerspectiveMode { get; private set; }
        public CustomizationMode CustomizationMode { get; private set; }
        public DiagramMode DiagramMode { get; private set; }
        public ValidationMode ValidationMode { get; private set; }
        public ProjectInstance ProjectMode { get; private set; }
        public OrderMode OrderMode { get; private set; }

        public void ChangeSchema(SchemaModelItem mode)
        {
            SchemaMode = mode;
        }

        /// <summary>
        /// Called with no argument, it clears the current perspective.
        /// </summary>
        public void ChangePerspective(PerspectiveMode mode = null)
        {
            PerspectiveMode = mode;
        }

        public void ChangeCustomization(CustomizationMode mode)
        {
            CustomizationMode = mode;
        }

        public void ChangeDiagram(DiagramMode mode)
        {
            DiagramMode = mode;
        }

        public void ChangeValidationMode(ValidationMode mode)
        {
            ValidationMode = mode;
        }

        public void ChangeProject(ProjectInstance mode)
        {
            ProjectMode = mode;
            // The stereotypes, extensions and customizations the project defines become its own kinds.
            if (mode != null) InitSelfElements(mode);
        }

        public void ChangeOrder(OrderMode mode)
        {
            OrderMode = mode;
        }

        #endregion

        /// <summary>
        /// Indexes schema data items: each property name goes into PropertySchemaDic, and each
        /// schema's reachable set is stored in GeneralizationRelations, replacing any earlier set
        /// for that id.
        /// </summary>
        private void FillDicData(List<SchemaDataItem> schemaDatas)
        {
            // Depth-first walk over SchemaRelations from curId. For example, with relations S→T
            // and T→U, starting at S gives {S, T, U}. The membership check stops the walk from
            // revisiting an id, so cycles end.
            void FindAll(string curId, HashSet<string> result)
            {
                result.Add(curId);
                var relations = SchemaMode.SchemaRelations.FindAll(o => o.SourceId == curId);
                foreach (var data in relations)
                {
                    if (result.Contains(data.TargetId))
                    {
                        continue;
                    }
                    else
                        FindAll(data.TargetId, result);
                }
            }

            try
            {
                foreach (var schema in schemaDatas)
                {
                    foreach (var item in schema.Properties)
                    {
                        // Properties without a name are not indexed.
                        if (item.Name == null) continue;
                        if (PropertySchemaDic.TryGetValue(item.Name, out string val))
                        {
                            PropertySchemaDic[item.Name] = val + "," + item.Id;
                        }
                        else
                        {
                            PropertySchemaDic[item.Name] = item.Id;
                        }
                    }
                    HashSet<string> result = new HashSet<string>();
                    FindAll(schema.Id, result);
                    GeneralizationRelations[schema.Id] = result;
                }
            }
            catch (Exception e)
            {
                Log.Error("填充Schema缓存异常", e);
            }
        }

        /// <summary>
        /// Indexes customizations. Derived property names are always added to PropertySchemaDic,
        /// but the ownership and connection caches are filled only when HideMetatype is true.
        /// </summary>
        private void FillDicData(List<CustomizationItem> customizations)
        {
            try
            {
                foreach (var custom in customizations)
                {
                    if (custom.DerivedPropertySpecifications != null)
                    {
                        foreach (var derive in custom.DerivedPropertySpecifications)
                        {
                            if (derive.Name == null) continue;
                            if (PropertySchemaDic.TryGetValue(derive.Name, out string val))
                            {
                                PropertySchemaDic[derive.Name] = val + "," + derive.Id;
                            }
                            else
                            {
                                PropertySchemaDic[derive.Name] = derive.Id;
                            }
                        }
                    }

                    if (!custom.HideMetatype) continue;

                    // For example, with target X, SuggestedOwnedTypes [A, B] and PossibleOwners
                    // [P], the result is CreatedDic[X] ⊇ {A, B} and CreatedDic[P] ⊇ every target,
                    // including X.
                    if (!CreatedDic.ContainsKey(custom.CustomizationTarget[0]))
                    {
                        CreatedDic[custom.CustomizationTarget[0]] = new HashSet<string>();
                    }

                    if (custom.SuggestedOwnedTypes != null)
                        CreatedDic[custom.CustomizationTarget[0]].UnionWith(custom.SuggestedOwnedTypes);

                    if (custom.PossibleOwners != null)
                        foreach (var owner in custom.PossibleOwners)
                        {
                            if (!CreatedDic.ContainsKey(owner))
                            {
                                CreatedDic[owner] = new HashSet<string>();
                            }

                            // All target ids, not only the first, become creatable under each
                            // possible owner.
                            CreatedDic[owner].UnionWith(custom.CustomizationTarget);
                        }

                    // Each allowed relationship that is not also disallowed lists the first target
                    // as a valid type at both its source and its target end.
                    if (custom.AllowedRelationships != null)
                        foreach (var metaRel in custom.AllowedRelationships)
                        {
                            if (custom.DisallowedRelationships != null)
                                if (custom.DisallowedRelationships.Contains(metaRel))
                                {
                                    continue;
                                }

                            if (!ConnectSourceDic.ContainsKey(metaRel))
                            {
                                ConnectSourceDic[metaRel] = new HashSet<string>();
                            }

                            ConnectSourceDic[metaRel].Add(custom.CustomizationTarget[0]);

                            if (!ConnectTargetDic.ContainsKey(metaRel))
                            {
                                ConnectTargetDic[metaRel] = new HashSet<string>();
                            }

                            ConnectTargetDic[metaRel].Add(custom.CustomizationTarget[0]);
                        }

                    if (custom.TypesForSource != null)
                    {
                        if (!ConnectSourceDic.ContainsKey(custom.CustomizationTarget[0]))
                        {
                            ConnectSourceDic[custom.CustomizationTarget[0]] = new HashSet<string>();
                        }

                        // Types named in DisallowedRelationships are filtered out of
                        // TypesForSource before the union.
                        if (custom.DisallowedRelationships != null)
                            ConnectSourceDic[custom.CustomizationTarget[0]].UnionWith(custom.TypesForSource
                                .Where(o => !custom.DisallowedRelationships.Contains(o)));
                        else
                            ConnectSourceDic[custom.CustomizationTarget[0]].UnionWith(custom.TypesForSource);
                    }

                    if (custom.TypesForTarget != null)
                    {
                        if (!ConnectTargetDic.ContainsKey(custom.CustomizationTarget[0]))
                        {
                            ConnectTargetDic[custom.CustomizationTarget[0]] = new HashSet<string>();
                        }

                        if (custom.DisallowedRelationships != null)
                            ConnectTargetDic[custom.CustomizationTarget[0]].UnionWith(custom.TypesForTarget
                                .Where(o => !custom.DisallowedRelationships.Contains(o)));
                        else
                            ConnectTargetDic[custom.CustomizationTarget[0]].UnionWith(custom.TypesForTarget);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("填充Customization缓存异常", e);
            }
        }

        /// <summary>
        /// Builds a schema relation owned by the project key. Both Name and NameAs take the data
        /// model's Value.
        /// </summary>
        private SchemaRelationItem CreateSchemaRelation(DataItem dataItem, string relationType, string owner)
        {
            var result = new SchemaRelationItem
            {
                Id = dataItem.Id,
                OwnerId = owner,
                Name = dataItem.Value,
                NameAs = dataItem.Value,
                SourceId = dataItem.SourceId,
                TargetId = dataItem.TargetId,
                RelationType = relationType
            };
            return result;
        }

        /// <summary>
        /// Builds a schema data item from a data model. It is owned by the project key and has an
        /// icon when a matching data property exists. Its properties come from the business's data
        /// models that are owned by this item.
        /// </summary>
        private SchemaDataItem CreateSchemaData(DataItem dataItem, BusinessModel business, ProjectInstance instance)
        {
            var result = new SchemaDataItem
            {
                Id = dataItem.Id,
                OwnerId = instance.ProjectService.Key,
                Name = dataItem.Value,
                NameAs = dataItem.Value,
                Origin = 7,
                Properties = new List<SchemaPropertyItem>()
            };
            var icon = dataItem.DataProperties.Find(o => o.SchemaId == "7059a931-9574-ae45-d152-b7ea84a424a8");
            if (icon != null)
            {
                result.Icon = icon.Value;
            }

            foreach (var subProperty in business.DataModels.Values)
            {
                if (subProperty.OwnerId != result.Id)
                {
                    continue;
                }

                // Only owned models with the property schema id become properties.
                if (subProperty.SchemaId == "e0753fae-4346-6c63-e4ee-efc986321279")
                {
                    // A property is skipped when it is the target of a "createRef" relation whose
                    // source data model has the schema id that the Init methods turn into
                    // extension relations.
                    var relation = business.Relations.Values.FirstOrDefault(o =>
                        o.TargetId == subProperty.Id && o.RelationType == "createRef");
                    if (relation != null &&
                        business.DataModels.TryGetValue(relation.SourceId, out var source) &&
                        source.SchemaId == "202e9c2a-f16b-4582-77d1-fa72bddf4a55")
                    {
                        continue;
                    }

                    result.Properties.Add(CreateSchemaProperty(subProperty, dataItem, instance));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a visible property whose control is chosen from its "type" and "multiplicity"
        /// data properties. When there is no type, the default data source id is kept.
        /// </summary>
        public SchemaPropertyItem CreateSchemaProperty(DataItem dataItem, DataItem owner, ProjectInstance instance)
        {
            var result = new SchemaPropertyItem
            {
                Id = dataItem.Id,
                OwnerId = owner.Id,
                Name = dataItem.Value,
                NameAs = dataItem.Value,
                MarkId = owner.Value,
                State = 1,
                Control = new SchemaControl()
            };
            result.Control.Visblity = 2;
            result.Control.DataSourceType = "fcc69966-b119-4747-f3fe-bb0d74868068";
            string multiplicity = string.Empty;
            // Each data property's schema id is resolved against the current work to get its name.
            // Unresolved ids, unnamed cases and null values are ignored.
            foreach (var item in dataItem.DataProperties)
            {
                if (item.Value == null) continue;
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, item.SchemaId, out var ex))
                {
                    switch (ex.Name)
                    {
                        case "type":
                            result.Control.DataSourceType = item.Value;
                            break;
                        case "isReadOnly":
                            // An unparsable isReadOnly value leaves the control's IsReadOnly
                            // unchanged.
                            if (bool.TryParse(item.Value, out var val))
                            {
                                result.Control.IsReadOnly = val;
                            }

                            break;
                        case "multiplicity":
                            multiplicity = item.Value;
                            break;
                    }
                }
            }

            // The multiplicity stays an empty string when none was read, which leads to a
            // single-select control for element types.
            result.Control.ControlType = GetControlType(result.Control.DataSourceType, multiplicity, instance);
            if (TryGetSpecificationAndPurpose(result.Control.ControlType, out var sf, out var pl))
            {
                result.Control.Specification = sf;
                result.Control.SpecPurpose = (int)pl;
            }

            return result;
        }

        /// <summary>
        /// Picks an editor name for a property type. A null type yields "StringEdit".
        /// Enumeration-derived types get a combo box. Element-derived types get a tree selector,
        /// multi-select when the multiplicity contains "*": "0..*" gives TreestyleMultiSelectEdit,
        /// and "1" gives TreestyleSingleSelectEdit.
        /// </summary>
        private string GetControlType(string type, string multi, ProjectInstance instance)
        {
            if (type is null) return "StringEdit";

            // The type counts as project-defined when any business model of the project has a data
            // model with that id.
            bool isProjectType = false;
            foreach (var business in instance.ProjectBusiness.Values)
            {
                if (business.DataModels.ContainsKey(type))
                {
                    isProjectType = true;
                    break;
                }
            }

            if (isProjectType)
            {
                // Project types are first mapped to a schema id so the generalization checks can
                // work on them.
                type = ConvertToInternalType(type, instance);
                if (CustomizationExtend.IsGeneralizationFrom(type, CustomizationExtend.ToSchemaId("Enumeration"), false, false))
                {
                    return "ComboBoxEdit";
                }
                else if (CustomizationExtend.IsGeneralizationFrom(type, CustomizationExtend.ToSchemaId("Element"), false, false))
                {
                    if (multi.Contains("*"))
                    {
                        return "TreestyleMultiSelectEdit";
                    }
                    else
                    {
                        return "TreestyleSingleSelectEdit";
                    }
                }
                else
                {
                    return "StringEdit";
                }
            }
            else
            {
                if (CustomizationExtend.IsGeneralizationFrom(type, CustomizationExtend.ToSchemaId("Enumeration"), false, false))
                {
                    return "ComboBoxEdit";
                }
                else if (CustomizationExtend.IsGeneralizationFrom(type, CustomizationExtend.ToSchemaId("Element"), false, false))
                {
                    if (multi.Contains("*"))
                    {
                        return "TreestyleMultiSelectEdit";
                    }
                    else
                    {
                        return "TreestyleSingleSelectEdit";
                    }
                }
                else if (type == "f9739d2e-8103-52ef-ac5f-de7689090328")
                {
                    return "IntegerEdit";
                }
                else if (type == "b14bd0d2-091a-a84e-5dab-f0c8735ce864")
                {
                    return "BooleanCheckEdit";
                }
                else if (type == "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2")
                {
                    return "RealEdit";
                }
                else
                {
                    return "StringEdit";
                }
            }
        }

        /// <summary>
        /// Maps a project data model id to a schema id. It follows SourceId→TargetId links until a
        /// target resolves to schema data in the current work, or returns the SchemaId of the item
        /// whose Id matches. It returns an empty string when nothing matches.
        /// </summary>
        private string ConvertToInternalType(string type, ProjectInstance instance)
        {
            string FindBy(string id)
            {
                foreach (var business in instance.ProjectBusiness.Values)
                {
                    foreach (var item in business.DataModels.Values)
                    {
                        // Items are scanned in dictionary order, and whichever check matches first
                        // decides the result.
                        if (item.SourceId == id)
                        {
                            if (SchemaExtends.TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, item.TargetId, out var schema))
                            {
                                return schema.Id;
                            }

                            return FindBy(item.TargetId);
                        }

                        if (item.Id == id)
                        {
                            return item.SchemaId;
                        }
                    }
                }

                return string.Empty;
            }

            return FindBy(type);
        }

        /// <summary>
        /// Only "ComboBoxEdit" has a specification: "FindEnumerationLiteral" with purpose 1. Every
        /// other control gets false, an empty string and 0.
        /// </summary>
        private bool TryGetSpecificationAndPurpose(string controlType, out string specification, out int purpose)
        {
            specification = string.Empty;
            purpose = 0;
            if (controlType == "ComboBoxEdit")
            {
                specification = "FindEnumerationLiteral";
                purpose = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a customization from a data model's string-valued data properties, keyed by the
        /// name of each property's schema. It then attaches the meta properties, property groups
        /// and derived properties owned by that model.
        /// </summary>
        private CustomizationItem CreateCustomizationItemBy(DataItem dataItem, BusinessModel business)
        {
            CustomizationItem result = new CustomizationItem();
            result.Id = dataItem.Id;
            result.Name = dataItem.Value;
            foreach (var subProperty in dataItem.DataProperties)
            {
                // Non-string values, including null, are skipped, as are schema ids that do not
                // resolve to a property; unknown names fall through the switch.
                if (subProperty.Value is not string vals)
                {
                    continue;
                }

                if (!SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,
                        subProperty.SchemaId, out var ex))
                {
                    continue;
                }

                switch (ex.Name)
                {
                    case "Abbreviation":
                        result.Abbreviation = vals;
                        break;
                    case "ApplyToSource":
                        // List values are split on semicolons with empty entries dropped, so
                        // "A;;B;" becomes ["A", "B"].
                        result.ApplyToSource = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "ApplyToTarget":
                        result.ApplyToTarget = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "AllowedRelationships":
                        result.AllowedRelationships = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "DisallowedRelationships":
                        result.DisallowedRelationships = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "HiddenOwnedDiagrams":
                        result.HiddenOwnedDiagrams = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "HiddenOwnedTypes":
                        result.HiddenOwnedTypes = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "HideMetatype":
                        // A value that is not a valid boolean counts as true.
                        result.HideMetatype = bool.TryParse(vals, out var dir) ? dir : true;
                        break;
                    case "SuggestedOwnedDiagrams":
                        result.SuggestedOwnedDiagrams = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "SuggestedOwnedTypes":
                        result.SuggestedOwnedTypes = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "TypesForSource":
                        result.TypesForSource = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "TypesForTarget":
                        result.TypesForTarget = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "PossibleOwners":
                        result.PossibleOwners = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "StandardExpertConfiguration":
                        result.StandardExpertConfiguration = vals;
                        break;
                    case "NotUsedUMLProperties":
                        result.NotUsedUMLProperties = vals;
                        break;
                    case "ParticipantEndType":
                        result.ParticipantEndType = vals;
                        break;
                    case "ReferenceEndType":
                        result.ReferenceEndType = vals;
                        break;
                    case "CustomizationTarget":
                        result.CustomizationTarget = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "Category":
                        result.Category = vals;
                        break;
                    case "Caption":
                        result.Caption = vals;
                        break;
                    case "NodeDisplayFormat":
                        result.NodeDisplayFormat = vals;
                        break;
                    case "MapDisplayFormat":
                        result.MapDisplayFormat = vals;
                        break;
                    case "TextDisplayFormat":
                        result.TextDisplayFormat = vals;
                        break;
                    case "QuickCreateByDrag":
                        result.QuickCreateByDrag = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "BindingElementType":
                        result.BindingElementType = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                            StringSplitOptions.RemoveEmptyEntries);
                        break;
                }
            }

            // Each of the three child lists is created only when a first matching child exists, so
            // a customization without derived properties keeps a null list, which FillDicData
            // checks for.
            foreach (var subProperty in business.DataModels.Values)
            {
                if (subProperty.OwnerId != result.Id)
                {
                    continue;
                }

                if (subProperty.SchemaId == "edf212ac-681a-5ac6-e5a1-eba3203a4caf")
                {
                    result.MetaProperties ??= new List<MetaProperty>();
                    result.MetaProperties.Add(CreateMetaProperty(subProperty));
                }
                else if (subProperty.SchemaId == "0efed43e-54f6-26d0-195a-fb0b531fd17c")
                {
                    result.PropertyGroups ??= new List<PropertyGroup>();
                    result.PropertyGroups.Add(CreatePropertyGroup(subProperty));
                }
                else if (subProperty.SchemaId == "e37da3b3-fa4c-3e1a-8fe5-e55b3372e3b6")
                {
                    result.DerivedPropertySpecifications ??= new List<DerivedPropertySpecification>();
                    result.DerivedPropertySpecifications.Add(CreateDerivedProperty(subProperty));
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a meta property from its data properties whose State is 1; the others are
        /// ignored.
        /// </summary>
        private MetaProperty CreateMetaProperty(DataItem dataItem)
        {
            MetaProperty result = new MetaProperty();
            result.Id = dataItem.Id;

            var properties = dataItem.DataProperties.FindAll(o => o.State == 1);
            foreach (var subProperty in properties)
            {
                if (!(subProperty.Value is string vals))
                {
                    continue;
                }

                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,
                        subProperty.SchemaId, out var ex))
                {
                    switch (ex.Name)
                    {
                        case "originProperty":
                            result.OriginProperty = vals;
                            break;
                        case "newName":
                            result.NewName = vals;
                            break;
                        case "newTypes":
                            result.NewTypes = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                                StringSplitOptions.RemoveEmptyEntries);
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a property group from data properties whose State is 1. Boolean flags that fail
        /// to parse keep their default values.
        /// </summary>
        private PropertyGroup CreatePropertyGroup(DataItem dataItem)
        {
            PropertyGroup result = new PropertyGroup();
            result.Id = dataItem.Id;

            var properties = dataItem.DataProperties.FindAll(o => o.State == 1);
            foreach (var subProperty in properties)
            {
                if (!(subProperty.Value is string vals))
                {
                    continue;
                }

                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,
                        subProperty.SchemaId, out var ex))
                {
                    switch (ex.Name)
                    {
                        case "properties":
                            result.Properties = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                                StringSplitOptions.RemoveEmptyEntries);
                            break;
                        case "columns":
                            result.Columns = vals.Split(new char[] { SplitCharConst.SEMICOLON },
                                StringSplitOptions.RemoveEmptyEntries);
                            break;
                        case "useAsNode":
                            if (bool.TryParse(vals, out var node))
                            {
                                result.UseAsNode = node;
                            }

                            break;
                        case "showGroupInElementSpecification":
                            if (bool.TryParse(vals, out var spec))
                            {
                                result.ShowGroupInElementSpecification = spec;
                            }

                            break;
                        case "showGroupInQuickProperties":
                            if (bool.TryParse(vals, out var props))
                            {
                                result.ShowGroupInQuickProperties = props;
                            }

                            break;
                        case "titleBarName":
                            result.TitleBarName = vals;
                            break;
                        case "titleBarDescription":
                            result.TitleBarDescription = vals;
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a derived property specification. Caption starts as the model's Value and is
        /// replaced only when a "caption" entry exists. Unlike the meta property and group
        /// builders, it reads data properties of any State.
        /// </summary>
        private DerivedPropertySpecification CreateDerivedProperty(DataItem dataItem)
        {
            DerivedPropertySpecification result = new DerivedPropertySpecification();
            result.Id = dataItem.Id;
            result.Name = dataItem.Value;
            result.Caption = dataItem.Value;
            foreach (var subProperty in dataItem.DataProperties)
            {
                if (!(subProperty.Value is string vals))
                {
                    continue;
                }

                if (!SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork,
                        subProperty.SchemaId, out var ex))
                {
                    continue;
                }

                switch (ex.Name)
                {
                    case "caption":
                        result.Caption = vals;
                        break;
                    case "type":
                        result.Type = vals;
                        break;
                    case "multiplicity":
                        result.Multiplicity = vals;
                        break;
                    case "documentation":
                        result.Documentation = vals;
                        break;
                    // The schema property named "express" fills Expression.
                    case "express":
                        result.Expression = vals;
                        break;
                    case "valueSetter":
                        result.ValueSetter = vals;
                        break;
                    case "isOrdered":
                        // Unparsable boolean values leave IsOrdered, IsUnique and IsReadOnly at
                        // their defaults.
                        if (bool.TryParse(vals, out var val))
                        {
                            result.IsOrdered = val;
                        }

                        break;
                    case "isUnique":
                        if (bool.TryParse(vals, out var unique))
                        {
                            result.IsUnique = unique;
                        }

                        break;
                    case "isReadOnly":
                        if (bool.TryParse(vals, out var read))
                        {
                            result.IsReadOnly = read;
                        }

                        break;
                }
            }

            return result;
        }
    }
}
