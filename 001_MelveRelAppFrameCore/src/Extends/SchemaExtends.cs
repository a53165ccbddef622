/*
 * Extension methods on ICurrentService that answer questions about the schema model. They walk
 * generalization and extension relations to find bases, derived schemas, stereotype metaclasses
 * and display names. Some walks use schema definitions in SchemaMode.SchemaRelations; others use
 * model data items found through DataExtends. Most walks are recursive lambdas that keep a list of
 * ids already collected, so repeated ids are skipped and cycles stop. Property lookups combine
 * these walks with the MetaclassBuilder, StereotypeBuilder and ExtendedModelBuilder singletons,
 * assembling properties in the order metaclass, stereotype, extended model. Customization ids are
 * mapped to their first CustomizationTarget before schema data is read, and fixed type ids map to
 * MetaDataType values.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.DataBuild;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.AppFrame.Core.Extends
{
    public static class SchemaExtends
    {
        /// <summary>
        /// Collects every schema reachable from curClass by following generalization relations from
        /// SourceId to TargetId, depth first. For A→B, B→C and A→D, the result is [B, C, D].
        /// baseSchemaIds is always the list, empty rather than null when nothing is found, and the
        /// return value only reports whether it holds any id.
        /// </summary>
        public static bool TryGetInheritSchemaDataByGeneralization(this ICurrentService service, string curClass, out List<string> baseSchemaIds)
        {
            List<string> schemas = new List<string>();

            // The Action is declared as null first so that the lambda can call itself through the
            // variable.
            Action<string> getNextBaseElement = null;
            getNextBaseElement = (string curId) =>
            {
                // FindAll scans the whole relation list on every call, so the walk costs one full
                // scan per visited schema.
                List<SchemaRelationItem> relationItems = service.SchemaMode.SchemaRelations.FindAll(o => o.SourceId == curId && o.RelationType == "generalization");
                foreach (SchemaRelationItem sri in relationItems)
                {
                    // Skipping ids already collected keeps a diamond from adding a base twice and
                    // ends a cycle. curClass itself is only added if a chain leads back to it.
                    if (schemas.Contains(sri.TargetId))
                    {
                        continue;
                    }

                    // The id is added before recursing, so a cycle that returns to it finds it
                    // already collected.
                    schemas.Add(sri.TargetId);
                    getNextBaseElement(sri.TargetId);
                }
            };

            getNextBaseElement(curClass);

            if (schemas.Count > 0)
            {
                baseSchemaIds = schemas;
                return true;
            }

            baseSchemaIds = schemas;
            return false;

        }

        /// <summary>
        /// Walks generalization relations in the opposite direction to
        /// TryGetInheritSchemaDataByGeneralization: from a TargetId to each SourceId that points at
        /// it, recursively. With B→A and C→B, starting at A collects [B, C]. The final Reverse
        /// turns this into [C, B], so the schemas found last in the walk come first.
        /// </summary>
        internal static List<string> GetDerivedClassByGeneralization(this ICurrentService service, string eleSchemdId)
        {
            List<string> superClass = new List<string>();
            Action<string> getNextBaseElement = null;
            getNextBaseElement = (string curId) =>
            {
                List<SchemaRelationItem> relationItems = service.SchemaMode.SchemaRelations.FindAll(o => o.TargetId == curId && o.RelationType == "generalization");
                foreach (SchemaRelationItem sri in relationItems)
                {
                    if (superClass.Contains(sri.SourceId))
                    {
                        continue;
                    }

                    superClass.Add(sri.SourceId);
                    getNextBaseElement(sri.SourceId);
                }
            };

            getNextBaseElement(eleSchemdId);
            superClass.Reverse();
            return superClass;
        }

        /// <summary>
        /// Same kind of walk as above, but over model data items rather than schema relations: only
        /// items whose SchemaId equals the UML Generalization schema id count as edges. isForward
        /// true follows from an item's source to its target; false follows from target back to
        /// source. endId is not in the result unless a chain returns to it.
        /// </summary>
        internal static List<string> GetGeneralizedEndBy(this ICurrentService service, string endId, bool isForward)
        {
            List<string> lst = new List<string>();
            string generSchema = CustomizationExtend.ToSchemaId("Generalization", SchemaOrigin.UML);
            Action<string> getNextEle = null;
            getNextEle = (string curClassId) =>
            {
                if (isForward)
                {
                    // When no data item has curClassId as its source, this branch of the walk
                    // simply ends.
                    if (DataExtends.TryGetDataItemBySource(service, curClassId, out List<DataItem> dataItems))
                    {
                        foreach (DataItem o in dataItems)
                        {
                            if (o.SchemaId == generSchema)
                            {
                                // Adding before recursing, under the Contains check, stops the
                                // walk on cycles and duplicate paths.
                                if (!lst.Contains(o.TargetId))
                                {
                                    lst.Add(o.TargetId);
                                    getNextEle(o.TargetId);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (DataExtends.TryGetDataItemByTarget(service, curClassId, out List<DataItem> dataItems))
                    {
                        foreach (DataItem o in dataItems)
                        {
                            if (o.SchemaId == generSchema)
                            {
                                if (!lst.Contains(o.SourceId))
                                {
                                    lst.Add(o.SourceId);
                                    getNextEle(o.SourceId);
                                }
                            }
                        }
                    }
                }
            };
            getNextEle(endId);
            return lst;
        }

        /// <summary>
        /// Collects, through model data items, the sources of Generalization items that point at
        /// stereotype, recursively. Any source that is itself the source of an Extension item is
        /// left out. An excluded source is not descended into, so stereotypes that generalize from
        /// it are also missed unless another path reaches them.
        /// </summary>
        internal static List<string> GetDerivedStereotypes(this ICurrentService service, string stereotype)
        {
            List<string> lst = new List<string>();
            string generSchema = CustomizationExtend.ToSchemaId("Generalization", SchemaOrigin.UML);
            string extensionSchema = CustomizationExtend.ToSchemaId("Extension", SchemaOrigin.UML);

            Func<string, bool> isExistExtension = null;
            // Returns true as soon as curSter has one outgoing data item of the Extension schema.
            // Returns false when it has none, or no outgoing items at all.
            isExistExtension = (string curSter) =>
            {
                if (DataExtends.TryGetDataItemBySource(service, curSter, out List<DataItem> dataItems))
                {
                    foreach (DataItem o in dataItems)
                    {
                        if (o.SchemaId == extensionSchema)
                        {
                            return true;
                        }
                    }
                }
                return false;
            };

            Action<string> getNextEle = null;
            getNextEle = (string curClassId) =>
            {
                if (DataExtends.TryGetDataItemByTarget(service, curClassId, out List<DataItem> dataItems))
                {
                    foreach (DataItem o in dataItems)
                    {
                        if (o.SchemaId == generSchema)
                        {
                            // The Extension test runs before the duplicate test, so it is repeated
                            // for every Generalization item that reaches an excluded source.
                            if (isExistExtension(o.SourceId))
                            {
                                continue;
                            }

                            if (!lst.Contains(o.SourceId))
                            {
                                lst.Add(o.SourceId);
                                getNextEle(o.SourceId);
                            }
                        }
                    }
                }
            };
            getNextEle(stereotype);
            return lst;
        }

        /// <summary>
        /// Finds the metaclass a stereotype extends: first on stereotypeId itself, then on
        /// successive first-generalization bases until an extension relation appears. inheritSters
        /// receives all generalization bases of stereotypeId whether or not a metaclass is found.
        /// The return value and metaClass reflect only the extension, and metaClass stays null on
        /// false.
        /// </summary>
        internal static bool TryGetInheritItemsOfStereotype(this ICurrentService service, string stereotypeId, out string metaClass, out List<string> inheritSters)
        {
            inheritSters = new List<string>();
            metaClass = null;
            // The lambdas below capture sourceId, so reassigning it in the loop changes what the
            // next Find looks for.
            string sourceId = stereotypeId;
            SchemaRelationItem sriExtension = service.SchemaMode.SchemaRelations.Find(o => o.SourceId == sourceId && o.RelationType == "extension");
            // Each step follows only the first generalization found (Find, not FindAll). With
            // several bases, only one branch is searched for the extension. A generalization cycle
            // without an extension ends the loop once a schema is reached again.
            HashSet<string> visited = new HashSet<string> { sourceId };
            while (sriExtension == null)
            {
                SchemaRelationItem sriGeneralization = service.SchemaMode.SchemaRelations.Find(o => o.SourceId == sourceId && o.RelationType == "generalization");
                // visited.Add returns false for a schema already reached, which breaks the loop on
                // a cycle; a missing generalization breaks it too.
                if (sriGeneralization != null && visited.Add(sriGeneralization.TargetId))
                {
                    sourceId = sriGeneralization.TargetId;
                    sriExtension = service.SchemaMode.SchemaRelations.Find(o => o.SourceId == sourceId && o.RelationType == "extension");
                }
                else
                {
                    break;
                }
            }
            // This replaces the empty list created above with the full depth-first base list, not
            // just the single branch the loop followed.
            TryGetInheritSchemaDataByGeneralization(service, stereotypeId, out inheritSters);

            if (sriExtension != null)
            {
                metaClass = sriExtension.TargetId;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a type id to a MetaDataType. The first four kinds have two fixed ids each: the ids
        /// GetTypeValueByName returns for one name with isPrimitive true and false, so both forms
        /// classify alike. Other ids are looked up as model data items and classified by their
        /// schema. An id that is neither fixed nor a data item gives None.
        /// </summary>
        public static MetaDataType GetMetaDataType(this ICurrentService service, string typeId)
        {
            switch (typeId)
            {
                case "f9739d2e-8103-52ef-ac5f-de7689090328":
                case "4a3fac80-36b0-fa96-538a-c11c0d16562b":
                    return MetaDataType.Integer;
                case "b14bd0d2-091a-a84e-5dab-f0c8735ce864":
                case "fe2432d6-8260-091a-1efa-f466da8450c2":
                    return MetaDataType.Bool;
                case "fcc69966-b119-4747-f3fe-bb0d74868068":
                case "b232c542-51dd-0319-d6c7-acaef07e9b71":
                    return MetaDataType.String;
                case "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2":
                case "5eca90b6-09a5-0d98-49fe-b11656942fe2":
                    return MetaDataType.Real;
                case "67ff58ce-5b5f-c050-c130-ef2b33ae074e":
                    return MetaDataType.Metaclass;
                case "7d7a156a-f869-3c8d-8716-fd1d3d479f54":
                    return MetaDataType.Stereotype;
                default:
                    // A found item whose schema is none of the four listed kinds falls back to the
                    // general Type.
                    if (service.TryGetDataItem(typeId, out DataItem di))
                    {
                        if (di.SchemaId == CustomizationExtend.ToSchemaId("Enumeration", SchemaOrigin.UML))
                        {
                            return MetaDataType.Enum;
                        }
                        else if (di.SchemaId == CustomizationExtend.ToSchemaId("PrimitiveType", SchemaOrigin.UML))
                        {
                            return MetaDataType.PrimitiveType;
                        }
                        else if (di.SchemaId == CustomizationExtend.ToSchemaId("DataType", SchemaOrigin.UML))
                        {
                            return MetaDataType.DataType;
                        }
                        else if (di.SchemaId == CustomizationExtend.ToSchemaId("ValueType", SchemaOrigin.UML))
                        {
                            // ValueType items are reported as SignalDataType, not as DataType.
                            return MetaDataType.SignalDataType;
                        }
                        else
                        {
                            return MetaDataType.Type;
                        }
                    }
                    break;
            }
            return MetaDataType.None;
        }

        /// <summary>
        /// Does the reverse of the fixed part of GetMetaDataType: returns the id for a built-in
        /// type name. Matching is exact and case-sensitive, so only the listed spellings work. For
        /// example, "int" with isPrimitive false gives the second Integer id, which GetMetaDataType
        /// maps back to Integer, while "Int" or "bool" give string.Empty.
        /// </summary>
        public static string GetTypeValueByName(this ICurrentService service, string name, bool isPrimitive = true)
        {
            switch (name)
            {
                case "Real":
                case "real":
                    return isPrimitive ? "8e1b2ecc-4f2b-a625-fdb1-4b8f3baeffa2" : "5eca90b6-09a5-0d98-49fe-b11656942fe2";
                case "Integer":
                case "int":
                    return isPrimitive ? "f9739d2e-8103-52ef-ac5f-de7689090328" : "4a3fac80-36b0-fa96-538a-c11c0d16562b";
                case "String":
                case "string":
                    return isPrimitive ? "fcc69966-b119-4747-f3fe-bb0d74868068" : "b232c542-51dd-0319-d6c7-acaef07e9b71";
                case "Bool":
                case "Boolean":
                    return isPrimitive ? "b14bd0d2-091a-a84e-5dab-f0c8735ce864" : "fe2432d6-8260-091a-1efa-f466da8450c2";
                default:
                    break;
            }

            return string.Empty;
        }
        /// <summary>
        /// Decides whether a schema or metaclass counts as a relationship by examining the classes
        /// recorded for it in GeneralizationRelations. A customization id is first replaced by its
        /// first CustomizationTarget. Only the entries in that set are tested for IsRelation, not
        /// the resolved id's own schema data; an id without an entry gives false.
        /// </summary>
        public static bool IsRelationShip(this ICurrentService service, string schemaIdOrmetaclassId)
        {
            string classId = schemaIdOrmetaclassId;
            if (service.TryGetCustomizationItem(schemaIdOrmetaclassId, out CustomizationItem ci))
            {
                // CustomizationTarget is indexed without a length check, so a customization must
                // have at least one target here.
                classId = ci.CustomizationTarget[0];
            }
            
            // GeneralizationRelations is a member of the concrete CurrentService, reached by
            // casting service to it.
            if ((service as MelveRel.AppFrame.Core.ResourceService.CurrentService).GeneralizationRelations.TryGetValue(classId, out HashSet<string> preClasses))
            {
                foreach (string preClass in preClasses)
                {
                    // Set entries with no schema data are skipped; the first entry marked
                    // IsRelation decides true.
                    SchemaDataItem sdi = service.SchemaMode.SchemaDatas.Find(o => o.Id == preClass);
                    if (sdi != null)
                    {
                        if (sdi.IsRelation)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Resolves a customization id to its first target as IsRelationShip does, then reads
        /// IsAbstract from the matching schema data. An id with no schema data is treated as not
        /// abstract.
        /// </summary>
        public static bool IsAbstract(this ICurrentService service, string schemaIdOrmetaclassId)
        {
            string metaClassId = schemaIdOrmetaclassId;
            if(service.TryGetCustomizationItem(schemaIdOrmetaclassId,out CustomizationItem ci))
            {
                metaClassId = ci.CustomizationTarget[0];
            }

            SchemaDataItem sdi = service.SchemaMode.SchemaDatas.Find(o => o.Id == metaClassId);
            if (sdi != null)
            {
                return sdi.IsAbstract;
            }

            return false;
        }

        /// <summary>
        /// Compares the Origin of the schema data behind two customizations. A side stays 0 when
        /// its id is not a customization or its target has no schema data. So two such ids compare
        /// equal, and a customization whose schema Origin is 0 matches them too.
        /// </summary>
        public static bool IsSameDomainModel(this ICurrentService service, string schemaIdA, string schemaIdB)
        {
            int valueA = 0, valueB = 0;
            if (service.TryGetCustomizationItem(schemaIdA, out CustomizationItem ciA))
            {
                if(service.TryGetSchemaDataBy(ciA.CustomizationTarget[0], out SchemaDataItem sdiA))
                {
                    valueA = sdiA.Origin;
                }
            }

            if (service.TryGetCustomizationItem(schemaIdB, out CustomizationItem ciB))
            {
                if (service.TryGetSchemaDataBy(ciB.CustomizationTarget[0], out SchemaDataItem sdiB))
                {
                    valueB = sdiB.Origin;
                }
            }

            return valueA == valueB;
        }

        /// <summary>
        /// Asks ExtendedModelBuilder first and falls back to MetaclassBuilder only when that gives
        /// null or an empty array; the true argument selects the source end. schemaIds may be null
        /// on a false return.
        /// </summary>
        public static bool TryGetConnectionConstraintsOfSourceEnd(this ICurrentService service, string lineSchemaId, out string[] schemaIds)
        {
            schemaIds = ExtendedModelBuilder.Instance().ConnectionConstraints(lineSchemaId, true);
            if (schemaIds == null ||schemaIds.Length==0)
            {
                schemaIds = MetaclassBuilder.Instance().ConnectionConstraints(lineSchemaId, true);
            }
            return schemaIds!=null && schemaIds.Length>0;
        }
        /// <summary>
        /// Mirrors the source-end method, passing false for the target end; the same fallback and
        /// return rule apply.
        /// </summary>
        public static bool TryGetConnectionConstraintsOfTargetEnd(this ICurrentService service, string lineSchemaId, out string[] schemaIds)
        {
            schemaIds = ExtendedModelBuilder.Instance().ConnectionConstraints(lineSchemaId, false);
            if (schemaIds == null || schemaIds.Length == 0)
            {
                schemaIds = MetaclassBuilder.Instance().ConnectionConstraints(lineSchemaId, false);
            }
            return schemaIds != null && schemaIds.Length > 0;
        }


        /// <summary>
        /// Builds the concrete schemas that can stand for baseSchemaId. It always starts with
        /// baseSchemaId and adds what GetDerivedClassByGeneralization finds from it. When
        /// baseSchemaId is not itself the source of an extension, it also adds each stereotype
        /// extending it, plus that stereotype's derived schemas. Abstract entries and duplicates
        /// are then removed. For class X extended by stereotype S, with S2 generalizing S, the list
        /// is X, X's derived schemas, S, S2, minus abstract ones.
        /// </summary>
        public static bool TryGetDerivedSchemasByBaseSchema(this ICurrentService service, string baseSchemaId,out string[] derivedSchemas)
        {
            List<string> lstDeri = new List<string>();

            //如果构造型存在，构造型即是相应的派生类型
            lstDeri.Add(baseSchemaId);

            //若依赖于构造型类型存在，则构造型的派生类型：该构造型以及自身和派生构造型
            if (service.SchemaMode.SchemaRelations.Exists(o => o.SourceId == baseSchemaId && o.RelationType == "extension"))
            {
                // Both branches add the same generalization-derived schemas; only the extension
                // lookup differs.
                lstDeri.AddRange(service.GetDerivedClassByGeneralization( baseSchemaId));
            }
            else
            {
                //获取  类  存在的构造型，及其自身和派生的构造型
                lstDeri.AddRange(service.GetDerivedClassByGeneralization(baseSchemaId));

                //若该类存在构造型
                List<SchemaRelationItem> sriExtend = service.SchemaMode.SchemaRelations.FindAll(o => o.TargetId == baseSchemaId && o.RelationType == "extension");
                foreach (SchemaRelationItem extendRela in sriExtend)
                {
                    lstDeri.Add(extendRela.SourceId);
                    lstDeri.AddRange(service.GetDerivedClassByGeneralization( extendRela.SourceId));
                }
            }

            //获取的衍生类型中不应该存在抽象元素
            lstDeri.RemoveAll(o => IsAbstract(service, o));
            lstDeri = lstDeri.Distinct().ToList();

            if (lstDeri.Count > 0)
            {
                derivedSchemas = lstDeri.ToArray();
                return true;
            }
            else
            {
                // derivedSchemas is null, not empty, on a false return.
                derivedSchemas = null;
                return false;
            }
        }
        /// <summary>
        /// Gathers every property a schema carries. When CustomizationExtend resolves schemaId to a
        /// metaclass and stereotypes, properties are assembled from the metaclass, then all
        /// stereotypes, then the extended model for schemaId. Otherwise schemaId is treated as a
        /// stereotype data item, and GetExtendMetaClassBy looks for its metaclass. If one is found,
        /// the metaclass and the stereotype are assembled. schemaProperties is null on false.
        /// </summary>
        public static bool TryGetInherentSchemaProperty(this ICurrentService service,string schemaId,out List<SchemaPropertyItem> schemaProperties)
        {
            List<SchemaPropertyItem> spis = new List<SchemaPropertyItem>();

            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(service, schemaId, out SchemaDataItem sdi,out SchemaDataItem[] sters))
            {
                string stersValue = string.Empty;
                if (sters != null)
                {
                    foreach (SchemaDataItem getSdi in sters)
                    {
                        // Stereotype ids are joined as "id1;id2;", with a trailing separator, and
                        // handed to StereotypeBuilder as one string.
                        stersValue = stersValue + getSdi.Id + ";";
                    }
                }


                if (sdi != null)
                {
                    MetaclassBuilder.Instance().AssembleSchemaProperty(sdi.Id, ref spis);
                }
                // StereotypeBuilder is still called when sters is null, then with an empty string.
                StereotypeBuilder.Instance().AssembleSchemaProperty(stersValue, ref spis);
                ExtendedModelBuilder.Instance().AssembleSchemaProperty(schemaId, ref spis);
            }
            else
            {
                string metaClassId = SchemaExtends.GetExtendMetaClassBy(service, schemaId);
                if (!string.IsNullOrEmpty(metaClassId))
                {
                    MetaclassBuilder.Instance().AssembleSchemaProperty(metaClassId, ref spis);
                    StereotypeBuilder.Instance().AssembleSchemaProperty(schemaId, ref spis);
                }
            }

            if (spis.Count > 0)
            {
                schemaProperties = spis;
                return true;
            }
            else
            {
                schemaProperties = null;
                return false;
            }
        }

        /// <summary>
        /// Uses the same assembly order as TryGetInherentSchemaProperty. Here the metaclass,
        /// stereotype string and schema id come from CustomizationExtend resolving a data item
        /// rather than a schema; nothing is assembled when that fails.
        /// </summary>
        public static bool TryGetActualSchemaProperty(this ICurrentService service, string dataId, out List<SchemaPropertyItem> schemaProperties)
        {
            List<SchemaPropertyItem> spis = new List<SchemaPropertyItem>();
          
            if (CustomizationExtend.TryGetActualMetaClassAndStereotype(service, dataId, out string schemaId ,out string metaclassId,out string sterStr))
            {
                MetaclassBuilder.Instance().AssembleSchemaProperty(metaclassId, ref spis);
                StereotypeBuilder.Instance().AssembleSchemaProperty(sterStr, ref spis);
                ExtendedModelBuilder.Instance().AssembleSchemaProperty(schemaId, ref spis);
            }

            if (spis.Count > 0)
            {
                schemaProperties = spis;
                return true;
            }
            else
            {
                schemaProperties = null;
                return false;
            }
        }

        /// <summary>
        /// Collects the metaclasses and stereotypes behind stereotype and assembles their
        /// properties; stereotype itself always stays in the stereotype list. For known schema
        /// data, origin 0 puts it among the metaclasses. Any other origin adds all its
        /// generalization bases and its metaclass, but only if a metaclass is found. For a model
        /// data item, only direct outgoing items are read: Extension-derived ones name metaclasses,
        /// Generalization-derived ones further stereotypes.
        /// </summary>
        public static bool TryGetSchemaPropertyByStereotype(this ICurrentService service, string stereotype, out List<SchemaPropertyItem> schemaProperties)
        {
            List<SchemaPropertyItem> spis = new List<SchemaPropertyItem>();
            List<string> metaclasses = new List<string>();
            List<string> sters = new List<string>();
            sters.Add(stereotype);

            if (service.TryGetSchemaDataBy(stereotype, out SchemaDataItem sri))
            {
                if (sri != null)
                {
                    if (sri.Origin == 0)
                    {
                        metaclasses.Add(sri.Id);
                    }
                    else
                    {
                        if (service.TryGetInheritItemsOfStereotype(sri.Id, out string metaClass, out List<string> inheritSters))
                        {

                            sters.AddRange(inheritSters);
                            metaclasses.Add(metaClass);
                        }
                    }
                }
            }
            else
            {
                if (service.TryGetDataItem(stereotype, out DataItem di))
                {
                    if (service.TryGetDataItemBySource(di.Id, out List<DataItem> dataItems))
                    {
                        foreach (DataItem item in dataItems)
                        {
                            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extension", SchemaOrigin.UML)))
                            {
                                metaclasses.Add(item.TargetId);
                            }
                            else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization", SchemaOrigin.UML)))
                            {
                                sters.Add(item.TargetId);
                            }
                        }

                    }
                }
            }

            // Duplicates are dropped so that a metaclass reached twice is assembled once.
            metaclasses = metaclasses.Distinct().ToList();
            sters = sters.Distinct().ToList();
            foreach(string metaclass in metaclasses)
            {
                MetaclassBuilder.Instance().AssembleSchemaProperty(metaclass, ref spis);
            }

            // Stereotypes go to StereotypeBuilder in one call, joined with ';' and without a
            // trailing separator.
            StereotypeBuilder.Instance().AssembleSchemaProperty(string.Join(";", sters.ToArray()), ref spis);

            foreach (string ster in sters)
            {
                // Only stereotypes that have a customization item add extended-model properties,
                // looked up by the customization's own Id.
                if(service.TryGetCustomizationItemBy(ster, out CustomizationItem ci))
                {
                    ExtendedModelBuilder.Instance().AssembleSchemaProperty(ci.Id, ref spis);
                }
            }
            
            if (spis.Count > 0)
            {
                schemaProperties = spis;
                return true;
            }
            else
            {
                schemaProperties = null;
                return false;
            }
        }

        /// <summary>
        /// Searches every schema data item's properties in list order and returns the first whose
        /// Id or Name equals idOrName. A name shared by several schemas therefore resolves to the
        /// first schema listed. Only if none matches are customizations with derived property
        /// specifications searched, each match converted by ExtendedModelBuilder. A match that
        /// converts to null lets the search continue, and value is null on false.
        /// </summary>
        public static bool TryGetSchemaPropertyBy(this ICurrentService service, string idOrName, out SchemaPropertyItem value)
        {
            value = null;
            foreach (SchemaDataItem item in service.SchemaMode.SchemaDatas)
            {
                value = item.Properties.Find(o => o.Id == idOrName || o.Name == idOrName);
                if (value != null)
                {
                    return true;
                }
            }

            // A null specification list makes the null-conditional comparison false, so those
            // customizations are skipped.
            var overSpecs=service.CustomizationMode.Customizations.FindAll(o => o.DerivedPropertySpecifications?.Count > 0);
            foreach(CustomizationItem spec in overSpecs)
            {
                DerivedPropertySpecification dps = spec.DerivedPropertySpecifications.Find(o=>o.Id==idOrName || o.Name==idOrName);
                if (dps != null)
                {
                    value = ExtendedModelBuilder.Instance().ConverTo(dps);
                    if (value != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Restricts the search to the properties TryGetInherentSchemaProperty assembles for
        /// schemaId, taking the first with a matching Id or Name in that list. Returns false when
        /// the schema has no properties or none match.
        /// </summary>
        public static bool TryGetSchemaPropertyBy(this ICurrentService service,string schemaId, string idOrName, out SchemaPropertyItem value)
        {
            value = null;
            if (service.TryGetInherentSchemaProperty(schemaId,out List<SchemaPropertyItem> spis))
            {
                value = spis.Find(o => o.Id == idOrName || o.Name == idOrName);
            }
            return value != null;
            
        }


        /// <summary>
        /// Finds schema data by Id or Name, and a single match is returned as is. With several
        /// matches, the first in list order whose Origin equals schemaOrigin, or that has a
        /// customization item, is chosen. Both tests apply per item, so an earlier item with a
        /// customization wins over a later one with the requested origin. If no item passes, the
        /// first match is returned.
        /// </summary>
        public static bool TryGetSchemaDataBy(this ICurrentService service, string idOrName, out SchemaDataItem value, SchemaOrigin schemaOrigin = SchemaOrigin.UML)
        {
            List<SchemaDataItem> sdis= service.SchemaMode.SchemaDatas.FindAll(o => o.Id == idOrName || o.Name == idOrName);
            
            if (sdis.Count == 0)
            {
                value = null;
                return false;
            }
            else
            {
                if (sdis.Count > 1)
                {
                    foreach (SchemaDataItem item in sdis)
                    {
                        if (item != null)
                        {
                            if (item.Origin == (int)schemaOrigin)
                            {
                                value = item;
                                return true;
                            }
                            else
                            {
                                //Profile时的继承关系是Customization
                                if (service.TryGetCustomizationItemBy(item.Id, out CustomizationItem _ci))
                                {
                                    value = item;
                                    return true;

                                }
                            }
                        }
                    }
                }

                // Reached for a single match, or for several where none passed the tests above.
                value = sdis[0];
                return value != null;
            }
        }

        /// <summary>
        /// Builds a display name. For schema data, it is the name plus the extended metaclass name
        /// in brackets: S with metaclass M gives "S[M]". For a model data item, it is the item's
        /// Value followed by one bracketed Value per Extension-derived outgoing item, so two
        /// extensions give "S[M1][M2]". A found item with an empty name or Value still returns
        /// false.
        /// </summary>
        public static bool TryGetStereotypeFullName(this ICurrentService service, string id, out string value)
        {
            value = string.Empty;
            if (service.TryGetSchemaDataBy(id, out SchemaDataItem sdis, SchemaOrigin.UML))
            {
                value = sdis.Name;
                if (service.TryGetInheritItemsOfStereotype(sdis.Id, out string metaclassId, out List<string> inhSters))
                {
                    SchemaDataItem sdi = service.SchemaMode.SchemaDatas.Find(o => o.Id == metaclassId);
                    if (sdi != null)
                    {
                        value = value + "[" + sdi.Name + "]";
                    }
                }

            }
            else
            {
                if (service.TryGetDataItem(id, out DataItem di))
                {
                    value = di.Value;
                    if (service.TryGetDataItemBySource(id, out List<DataItem> dis))
                    {
                        foreach (DataItem item in dis)
                        {
                            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Extension", SchemaOrigin.UML)))
                            {
                                if (service.TryGetDataItem(item.TargetId, out DataItem extendDi))
                                {
                                    value = value + "[" + extendDi.Value + "]";
                                }
                            }
                        }
                    }
                }

            }
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Keeps the non-null schema data items whose Origin is among those ProjectStructure allows
        /// for the perspective. schemaDatas is an empty list, not null, when nothing qualifies.
        /// </summary>
        public static bool TryGetValidSchemaDatasBy(this SchemaModelItem schemaModel, ProjectPerspective perspective, out List<SchemaDataItem> schemaDatas)
        {
            schemaDatas = new List<SchemaDataItem>();

            List<int> validOrigins = ProjectStructure.Instance().GetSchemaRange(perspective);
            foreach(SchemaDataItem item in schemaModel.SchemaDatas)
            {
                if(item!=null && validOrigins.Contains(item.Origin))
                {
                    schemaDatas.Add(item);
                }
            }

            return schemaDatas.Count > 0;
        }
        /// <summary>
        /// Returns the Origin of the schema data behind a customization as a SchemaOrigin. The
        /// lookup goes through SingleApp.Instance().CurrentWork rather than the service argument.
        /// Returns UML when schemaId is not a customization or its first target has no schema data.
        /// </summary>
        public static SchemaOrigin GetDomainCategoryBy(this ICurrentService service,string schemaId)
        {
            if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, schemaId, out CustomizationItem ci))
            {
                if (TryGetSchemaDataBy(SingleApp.Instance().CurrentWork, ci.CustomizationTarget[0], out SchemaDataItem sdi))
                {
                    if (sdi != null)
                    {
                        return (SchemaOrigin)sdi.Origin;
                    }
                }
            }
            return SchemaOrigin.UML;
        }

        /// <summary>
        /// 获取嵌套于数据属性中的扩展集
        /// </summary>
        static string GetExtendMetaClassBy(ICurrentService service, string sterId)
        {
            //寻找构造型与实例的关联关系
            if (service.TryGetDataItem(sterId, out DataItem di))
            {
                // Scans, in order, the data items whose source is the stereotype's data item, and
                // returns on the first that yields a metaclass.
                if (service.TryGetDataItemBySource(di.Id, out List<DataItem> dis))
                {
                    foreach (DataItem item in dis)
                    {
                        //实例与构造型的关联关系
                        if (item.SchemaId == "202e9c2a-f16b-4582-77d1-fa72bddf4a55")
                        {
                            // An item of this schema has its TargetId returned as the metaclass
                            // directly, with no further checks.
                            return item.TargetId;
                        }
                        else if (item.SchemaId == "991a286f-3462-5d5c-400c-218e7883355f")
                        {
                            // For the other schema the target is resolved as schema data through
                            // TryGetInheritItemsOfStereotype, or else as another data item by
                            // recursion. A target that yields nothing lets the scan move on to the
                            // next item.
                            if (service.TryGetSchemaDataBy(item.TargetId, out SchemaDataItem sdi))
                            {
                                if (service.TryGetInheritItemsOfStereotype(sdi.Id, out string metaclassId, out List<string> sters))
                                {
                                    return metaclassId;
                                }
                            }
                            else
                            {
                                // Recursion continues through data items until one yields a
                                // metaclass or has no matching outgoing items.
                                string metaclass = GetExtendMetaClassBy(service, item.TargetId);
                                if (!string.IsNullOrEmpty(metaclass))
                                {
                                    return metaclass;
                                }
                            }
                        }
                    }
                }
            }

            // The empty string means no metaclass was found; TryGetInherentSchemaProperty tests it
            // with string.IsNullOrEmpty.
            return string.Empty;
        }
    }
}
