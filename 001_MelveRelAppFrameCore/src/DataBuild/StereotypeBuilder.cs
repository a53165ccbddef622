/*
 * Keeps a data item's property list in step with its stereotypes, through one shared builder
 * derived from DataBuilder. A stereotype id is resolved in one of two ways. If it is a schema
 * entry, its own properties and those of the ids reported through generalization are used.
 * Otherwise it is treated as a data item: its child items that pass the Property schema check are
 * used, and Generalization items sourced from it lead on to parent stereotypes. Assemble,
 * AddStereotype and AssembleSchemaProperty add entries, while Disassemble and RemoveStereotype
 * remove entries with matching schema ids. Every lookup goes through
 * SingleApp.Instance().CurrentWork, so results depend on the work held there.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MelveRel.AppFrame.Core.DataBuild
{
    /// <summary>
    /// Obtained only through Instance(), since the constructor is private.
    /// </summary>
    class StereotypeBuilder: DataBuilder
    {
        #region 单例代码

        /// <summary>
        /// Created on the first Instance() call and returned by every later call.
        /// </summary>
        private static StereotypeBuilder instance;

        private StereotypeBuilder()
        {
        }

        public static StereotypeBuilder Instance()
        {
            if (instance == null)
                instance = new StereotypeBuilder();
            return instance;
        }

        #endregion

        //类型变更时，重新组装类型相关的数据 重制继承属性中 默认值 redefinition属性 
        public override void Assemble(ref DataItem dm)
        {
            SchemaDataItem metaClass;
            SchemaDataItem[] stereotype;
            // Nothing happens when the lookup fails or gives no stereotype array; the meta class
            // output is not used here, and only schema-entry stereotypes are handled.
            if(SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(dm.SchemaId, out metaClass, out stereotype))
            {
                if(stereotype!=null)
                {
                    List<string> props = new List<string>();
                    // For each stereotype, its inherited ids come first and then its own id. For
                    // example, A inheriting B plus C inheriting B gives B, A, B, C, which Distinct
                    // reduces to B, A, C, so B's properties are added once.
                    foreach(var ster in stereotype)
                    {
                        //匹配情况，构造型的子集
                        List<string> classInheritIds;
                        if (SingleApp.Instance().CurrentWork.TryGetInheritSchemaDataByGeneralization(ster.Id, out classInheritIds))
                        {
                            props.AddRange(classInheritIds);
                        }
                        props.Add(ster.Id);
                    }
                    props = props.Distinct().ToList();
                    //构造一个继承属性列表，获取构造型的继承属性并存储

                    List<string> redefinitionList = new List<string>();
                    //非匹配情况，且非默认属性
                    foreach (var cla in props)
                    {
                        //存在
                        var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == cla);
                        // Ids with no entry in SchemaMode.SchemaDatas are skipped without error.
                        if (schemaData != null)
                        {
                            foreach (var sp in schemaData.Properties)
                            {
                                // The redefined id is collected so that, after every property is
                                // added, any property of dm whose SchemaId was redefined is
                                // removed, including ones dm had before the call.
                                if (!string.IsNullOrEmpty(sp.Redefinition))
                                {
                                    redefinitionList.Add(sp.Redefinition);
                                }

                                // Each schema property gets a new instance with a fresh GUID,
                                // owned by dm with State 1. No existing property with the same
                                // SchemaId is looked for, so each call appends a full set.
                                DataProperty dp = new DataProperty()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    SchemaId = sp.Id,
                                    OwnerId = dm.Id,
                                    State = 1,
                                    Value = sp.DefaultValue
                                };
                                // An empty default is stored as null, the same as a missing one.
                                if (string.IsNullOrEmpty(dp.Value))
                                {
                                    dp.Value = null;
                                }
                                dm.DataProperties.Add(dp);
                            }
                        }
                    }
                    //非匹配情况，且为默认属性不做处理
                    dm.DataProperties.RemoveAll(o => redefinitionList.Contains(o.SchemaId));

                }
            }
        }

        //重制 构造型 属性
        public override void Disassemble(ref DataItem dm)
        {
            SchemaDataItem metaClass;
            SchemaDataItem[] stereotype;
            // Uses the same stereotype set as Assemble but only removes. A property goes when its
            // SchemaId equals any property id of those stereotypes or their inherited ids,
            // whatever its value.
            if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(dm.SchemaId, out metaClass, out stereotype))
            {
                if(stereotype!=null)
                {
                    List<string> allSchemaDataIds = new List<string>();
                    //获取实例所有构造型(Schema)继承属性
                    foreach (var ster in stereotype)
                    {
                        //匹配情况，构造型的子集
                        List<string> classInheritIds;
                        if (SingleApp.Instance().CurrentWork.TryGetInheritSchemaDataByGeneralization(ster.Id, out classInheritIds))
                        {
                            allSchemaDataIds.AddRange(classInheritIds);
                        }
                        allSchemaDataIds.Add(ster.Id);
                    }
                    // Distinct keeps each id to one removal scan; a repeated scan would find
                    // nothing left to remove.
                    allSchemaDataIds = allSchemaDataIds.Distinct().ToList();
                    //删除所有属性，暂不处理默认属性
                    foreach (var cla in allSchemaDataIds)
                    {
                        //存在
                        var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == cla);
                        if (schemaData != null)
                        {
                            foreach (var sp in schemaData.Properties)
                            {
                                // Properties that Assemble removed as redefined are not put back
                                // by this method.
                                dm.DataProperties.RemoveAll(o => o.SchemaId == sp.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extends schemaProperties with the property definitions of the stereotypes listed in a
        /// semicolon-separated id string.
        /// </summary>
        public override void AssembleSchemaProperty(string stereotypes, ref List<SchemaPropertyItem> schemaProperties)
        {
            // Null or empty input leaves the list unchanged.
            if(string.IsNullOrEmpty(stereotypes))
            {
                return;
            }
            // The variable is declared before the lambda is assigned so the lambda can call itself
            // through it in the recursion below.
            Action<string> action = null;
            // Empty entries are dropped, so "A;;B;" yields A and B.
            string[] stereotypesAry = stereotypes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> inheritClass = new List<string>();
            List<DataItem> actualStereotypes = new List<DataItem>();


            action = (sterId) =>
            {
                SchemaDataItem st;
                // Schema-entry ids collect in inheritClass. Ids that are instead data items
                // collect in actualStereotypes and are followed to parent stereotypes, which may
                // be of either kind.
                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(sterId, out st))
                {
                    List<string> classInheritIds;
                    if (SingleApp.Instance().CurrentWork.TryGetInheritSchemaDataByGeneralization(sterId, out classInheritIds))
                    {
                        inheritClass.AddRange(classInheritIds);
                    }
                    // The stereotype's own id follows its inherited ids; the later Distinct keeps
                    // the first occurrence of each.
                    inheritClass.Add(sterId);
                }
                else
                {
                    DataItem obj;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(sterId, out obj))
                    {
                        actualStereotypes.Add(obj);

                        List<DataItem> dps;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sterId, out dps))
                        {
                            // Only items sourced from this stereotype whose schema passes the
                            // Generalization check are followed, recursing on their TargetId.
                            foreach (var dp in dps)
                            {
                                //先获取继承关系 继承关系支持级联
                                if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization")))
                                {
                                    //构造型递归
                                    action(dp.TargetId);
                                }
                            }
                        }
                    }
                }
            };

            foreach (string sterId in stereotypesAry)
            {
                // Each listed id is resolved on its own; an id that matches neither a schema entry
                // nor a data item adds nothing.
                action(sterId);
            }

            //继承属性
            inheritClass = inheritClass.Distinct().ToList();
            //非匹配情况，且非默认属性
            List<string> redefinitionList = new List<string>();
            // A definition whose Id is already in the list is not added again, but its
            // redefinition is still recorded.
            foreach (var cla in inheritClass)
            {
                //存在
                var sc = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == cla);
                if (sc != null)
                {
                    foreach (var sp in sc.Properties)
                    {
                        // Every id collected here is removed from the whole list at the end,
                        // including entries present before the call and definitions built from
                        // data-item stereotypes.
                        if(!string.IsNullOrEmpty(sp.Redefinition))
                        {
                            redefinitionList.Add(sp.Redefinition);
                        }
                        if(schemaProperties.Exists(o => o.Id == sp.Id ))
                        {
                            continue;
                        }

                        schemaProperties.Add(sp);
                    }
                }
            }

            // Data-item stereotypes contribute their child items that pass the Property check,
            // turned into definitions by CurrentService.CreateSchemaProperty with the current
            // ProjectMode; a null result is skipped.
            if(actualStereotypes.Count>0)
            {
                // This instance is used here only for its CreateSchemaProperty calls.
                CurrentService service = new CurrentService();
                foreach (var actualStereotype in actualStereotypes)
                {
                    List<DataItem> settingItems;
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(actualStereotype.Id, out settingItems))
                    {
                        foreach (var settingItem in settingItems)
                        {
                            //过滤引用
                            bool valid = true;
                            List<DataRelation> drlist;
                            // A child is skipped when a createRef relation targets it from an item
                            // whose SourceId is this stereotype; the first such relation ends the
                            // scan.
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(settingItem.Id, out drlist))
                            {
                                foreach (var dr in drlist)
                                {
                                    //配置项模型关系必为 createRef
                                    if (dr.RelationType == "createRef")
                                    {
                                        DataItem value;
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dr.SourceId, out value))
                                        {
                                            if (value.SourceId == actualStereotype.Id)
                                            {
                                                valid = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (valid)
                            {
                                if (settingItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), true))
                                {
                                    var sp = service.CreateSchemaProperty(settingItem, actualStereotype, SingleApp.Instance().CurrentWork.ProjectMode);
                                    if (sp != null)
                                    {
                                        sp.State = 1; //不为默认属性
                                        schemaProperties.Add(sp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            

            //删除 释义为构造型ID的属性
            schemaProperties.RemoveAll(o => redefinitionList.Contains(o.Id));
        }

        /// <summary>
        /// Adds one stereotype's properties to dm by delegating to RecursiveFill; the item is
        /// changed in place.
        /// </summary>
        public void AddStereotype(ref DataItem dm, string stereotype)
        {
            RecursiveFill(ref dm, stereotype);
        }

        /// <summary>
        /// Resolves a stereotype the same two ways as AssembleSchemaProperty, but writes
        /// DataProperty entries into dm instead of definitions.
        /// </summary>
        private void RecursiveFill(ref DataItem dm, string sterId)
        {
            SchemaDataItem ster;
            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(sterId, out ster))
            {
                List<string> props = new List<string>();
                //匹配情况，构造型的子集
                List<string> classInheritIds;
                if (SingleApp.Instance().CurrentWork.TryGetInheritSchemaDataByGeneralization(sterId, out classInheritIds))
                {
                    props.AddRange(classInheritIds);
                }
                props.Add(sterId);
                //构造一个继承属性列表，获取构造型的继承属性并存储

                //非匹配情况，且非默认属性
                foreach (var cla in props)
                {
                    //存在
                    var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == cla);
                    if (schemaData != null)
                    {
                        foreach (var pro in schemaData.Properties)
                        {
                            string ids;
                            // CurrentWork must be a CurrentService here, because the as-cast
                            // result is used directly. PropertySchemaDic maps a property name to a
                            // comma-separated id string.
                            if ((SingleApp.Instance().CurrentWork as CurrentService).PropertySchemaDic.TryGetValue(pro.Name, out ids))
                            {
                                // When the name maps to other ids, dm's properties with any of
                                // those ids other than pro.Id are removed, leaving one per name.
                                // For example, name Size mapped to "p1,p2" while adding p2 removes
                                // dm's p1 property.
                                if (ids != pro.Id)//如果非自己属性 去除构造型属性列表中相同属性
                                {
                                    string[] arr = ids.Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    dm.DataProperties.RemoveAll(o => arr.Contains(o.SchemaId) && o.SchemaId != pro.Id); //当属性有冲突时，依先删除原有属性
                                }
                            }
                            //如果原有属性继承自构造型属性，不处理
                            if (dm.DataProperties.Exists(o => o.SchemaId == pro.Id)) //检查属性是否重复
                            {
                                // An existing property with this SchemaId keeps its value and is
                                // not added a second time.
                                continue;
                            }

                            // New properties start with a null value, unlike Assemble, which
                            // copies the schema default.
                            DataProperty dp = new DataProperty()
                            {
                                Id = Guid.NewGuid().ToString(),
                                SchemaId = pro.Id,
                                OwnerId = dm.Id,
                                State = 1,
                                Value = null
                            };
                            dm.DataProperties.Add(dp);

                        }
                    }
                }
            }
            else
            {
                // Not a schema entry, so the id is looked up as a data item. Its Property-type
                // children become properties keyed by the child item's own Id.
                DataItem obj;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(sterId, out obj))
                {
                    List<DataItem> settingItems;
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(obj.Id, out settingItems))
                    {
                        foreach (var settingItem in settingItems)
                        {
                            //过滤引用
                            bool valid = true;
                            List<DataRelation> drlist;
                            // Same createRef filter as in AssembleSchemaProperty: children
                            // referenced from an item sourced from this stereotype are skipped.
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(settingItem.Id, out drlist))
                            {
                                foreach (var dr in drlist)
                                {
                                    //配置项模型关系必为 createRef
                                    if (dr.RelationType == "createRef")
                                    {
                                        DataItem value;
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dr.SourceId, out value))
                                        {
                                            if (value.SourceId == sterId)
                                            {
                                                valid = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (valid)
                            {
                                if (settingItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), true))
                                {
                                    // This branch has no check for an existing property with the
                                    // same SchemaId.
                                    DataProperty dp = new DataProperty()
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        SchemaId = settingItem.Id,
                                        OwnerId = dm.Id,
                                        State = 1,
                                        Value = null
                                    };
                                    dm.DataProperties.Add(dp);
                                }
                            }
                        }
                    }

                    List<DataItem> dps;
                    // Parent stereotypes reached through Generalization items are filled into the
                    // same dm after this stereotype's own children.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sterId, out dps))
                    {
                        foreach (var dp in dps)
                        {
                            //先获取继承关系 继承关系支持级联
                            if (dp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization")))
                            {
                                //构造型递归
                                RecursiveFill(ref dm, dp.TargetId);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Removes one stereotype's properties from dm. For a data-item stereotype, only its own
        /// Property-type children are removed, since Generalization items are not followed here.
        /// Properties removed earlier for a name clash are not restored.
        /// </summary>
        public void RemoveStereotype(ref DataItem dm, string stereotype)
        {
            SchemaDataItem ster;
            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(stereotype, out ster))
            {
                List<string> props = new List<string>();
                //匹配情况，构造型的子集
                List<string> classInheritIds;
                if (SingleApp.Instance().CurrentWork.TryGetInheritSchemaDataByGeneralization(stereotype, out classInheritIds))
                {
                    props.AddRange(classInheritIds);
                }
                props.Add(stereotype);
                //构造一个继承属性列表，获取构造型的继承属性并存储

                //非匹配情况，且非默认属性
                foreach (var cla in props)
                {
                    //存在
                    var schemaData = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == cla);
                    if (schemaData != null)
                    {
                        foreach (var sp in schemaData.Properties)
                        {
                            dm.DataProperties.RemoveAll(o => o.SchemaId == sp.Id);
                        }
                    }
                }
            }
            else
            {
                DataItem obj;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(stereotype, out obj))
                {
                    List<DataItem> settingItems;
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(obj.Id, out settingItems))
                    {
                        foreach (var settingItem in settingItems)
                        {
                            // Removal is by child item Id, which is the SchemaId that
                            // RecursiveFill gave such properties.
                            if (settingItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), true))
                            {
                                dm.DataProperties.RemoveAll(o => o.SchemaId == settingItem.Id);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for every schema id and both directions.
        /// </summary>
        public override string[] ConnectionConstraints(string schemaId, bool sourceOrTarget)
        {
            return null;
        }
    }
}
