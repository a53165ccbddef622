/*
 * Fills data items and schema property lists with the properties that a metaclass and its
 * generalization ancestors declare in the current work's schema data. Assemble and
 * AssembleSchemaProperty both walk the ancestor ids followed by the class itself and collect every
 * Redefinition target along the way. At the end they remove properties with those ids, so a
 * redefining property replaces the one it redefines. Connection constraints come from the
 * customization tied to the item's metaclass.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.AppFrame.Core.DataBuild
{
    class MetaclassBuilder : DataBuilder
    {

        private static MetaclassBuilder instance = null;
        private MetaclassBuilder()
        { }

        public static MetaclassBuilder Instance()
        {
            if (instance == null)
                instance = new MetaclassBuilder();
            return instance;
        }

        /// <summary>
        /// Runs only when the lookup succeeds and yields a metaclass. Each schema property becomes
        /// a DataProperty with State 0, holding the property's default value.
        /// </summary>
        public override void Assemble(ref DataItem dm)
        {
            if(CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, dm.SchemaId,out SchemaDataItem metaClass, out SchemaDataItem[] stereotypes) && metaClass != null)
            {
                List<string> idList = new List<string>();

                if (SchemaExtends.TryGetInheritSchemaDataByGeneralization(SingleApp.Instance().CurrentWork, metaClass.Id, out List<string> idList1))
                {
                    idList.AddRange(idList1);
                }
                idList.Add(metaClass.Id);

                List<string> redefinitionList = new List<string>();
                foreach (var cla in idList)
                {
                    var tmp = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == cla);
                    if(tmp!=null)
                    {
                        foreach (var data in tmp.Properties)
                        {
                            if (!string.IsNullOrEmpty(data.Redefinition))
                            {
                                redefinitionList.Add(data.Redefinition);
                            }

                            DataProperty mpe = new DataProperty
                            {
                                Id = System.Guid.NewGuid().ToString(),
                                SchemaId = data.Id,
                                OwnerId = dm.Id,
                                State = 0,
                                Value = data.DefaultValue
                            };

                            if (string.IsNullOrEmpty(mpe.Value))
                            {
                                mpe.Value = null;
                            }

                            // Example: with no default value and stereotypes s1 and s2, Value
                            // grows from null to s1; and then s1;s2;, and TrimEnd leaves s1;s2. An
                            // empty stereotype array leaves Value null.
                            if(data.Id == "681aa9f0-1d88-485e-a7d8-2b6d52e82519")   //特征存值
                            {
                                if(stereotypes != null)
                                {
                                    foreach (var streotype in stereotypes)
                                    {
                                        mpe.Value += streotype.Id + ";";
                                    }
                                    mpe.Value = mpe.Value?.TrimEnd(';');
                                }
                            }

                            dm.DataProperties.Add(mpe);
                        }
                    }
                }

                // The removal covers all of dm.DataProperties, including entries the caller or
                // another builder added earlier.
                dm.DataProperties.RemoveAll(o=> redefinitionList.Contains(o.SchemaId));
            }
        }
        /// <summary>
        /// Adds each property not already in the list by Id, so an entry the caller passed in wins
        /// over an inherited one with the same id. The added items are the schema data's own
        /// objects, not copies.
        /// </summary>
        public override void AssembleSchemaProperty(string metaClassId, ref List<SchemaPropertyItem> schemaProperties)
        {
            List<string> idList= new List<string>();
            if (SchemaExtends.TryGetInheritSchemaDataByGeneralization(SingleApp.Instance().CurrentWork, metaClassId, out List<string> idList1))
            {
                idList.AddRange(idList1);
            }
            idList.Add(metaClassId);

            List<string> redefinitionList = new List<string>();
            foreach (var cla in idList)
            {
                var dataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id==cla);

                if (dataItem != null)
                {
                    foreach (var dp in dataItem.Properties)
                    {
                        if (!string.IsNullOrEmpty(dp.Redefinition))
                        {
                            redefinitionList.Add(dp.Redefinition);
                        }

                        if (!schemaProperties.Exists(o => o.Id == dp.Id))
                        {
                            schemaProperties.Add(dp);
                        }
                    }
                }

            }

            schemaProperties.RemoveAll(o => redefinitionList.Contains(o.Id));
        }

        /// <summary>
        /// Returns the source or target types of the customization tied to the schema's metaclass,
        /// or null when either lookup finds nothing.
        /// </summary>
        public override string[] ConnectionConstraints(string schemaId, bool sourceOrTarget)
        {
            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, schemaId, out SchemaDataItem metaClass, out SchemaDataItem[] stereotypes))
            {
                if (metaClass != null && CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, metaClass.Id, out CustomizationItem customization))
                {
                    return sourceOrTarget ? customization.TypesForSource : customization.TypesForTarget;
                }
            }
            return null;
        }

        public override void Disassemble(ref DataItem data)
        {

        }
    }
}
