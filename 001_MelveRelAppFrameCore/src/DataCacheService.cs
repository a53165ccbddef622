/*
 * Builds and holds six in-memory lookup indexes over loaded business models, shared through one
 * eagerly created instance. Each index maps a business Id to an inner map from a related Id
 * (schema, owner, source, target, or a relation's source or target) to the Ids of the business,
 * its data models or its relations that carry that value. LoadProjectCache fills the indexes for
 * many businesses in parallel, taking each index's own lock for each update. RemoveProjectCache
 * drops a business's whole entry from every index, Clear empties them all, and the indexes are
 * also exposed directly as properties for lookups.
 */
using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Core
{
    class DataCacheService
    {
        /// <summary>
        /// Created when the class is initialized, so Instance never returns null and needs no
        /// locking of its own.
        /// </summary>
        private static DataCacheService instance =  new DataCacheService();
        /// <summary>
        /// Reached only from the static initializer above; it creates all six indexes empty, so the
        /// load and remove methods can lock and index them without null checks.
        /// </summary>
        private DataCacheService()
        {
            SchemaDic = new Dictionary<string, Dictionary<string, List<string>>>();
            OwnerDic = new Dictionary<string, Dictionary<string, List<string>>>();
            SourceDic = new Dictionary<string,  Dictionary<string, List<string>>>();
            TargetDic = new Dictionary<string, Dictionary<string, List<string>>>();
            RelationSourceDic = new Dictionary<string, Dictionary<string, List<string>>>();
            RelationTargetDic = new Dictionary<string, Dictionary<string, List<string>>>();
        }

        public static  DataCacheService Instance()
        {
            return instance;
        }

        /// <summary>
        /// Businesses are handled in parallel, so each check-then-add on an index sits inside that
        /// index's lock. Ids are appended to lists without a duplicate check, so loading the same
        /// business twice lists its Ids twice. Example: business B1 with SchemaId S1 and one data
        /// model D1 with SchemaId S2 yields SchemaDic[B1] = {S1: [B1], S2: [D1]}.
        /// </summary>
        public void LoadProjectCache(List<BusinessModel> businessModels)
        {
        
            Parallel.ForEach(businessModels,business =>
            {
                // The business itself is indexed under its own SchemaId with no empty check, so
                // SchemaId must be usable as a dictionary key; owner, source and target below are
                // skipped when null or empty.
                lock (SchemaDic)
                {
                    // Outer and inner maps are created on first use, so the Add that follows
                    // always finds a list.
                    if(! SchemaDic.ContainsKey(business.Id))
                    {
                        SchemaDic[business.Id] = new Dictionary<string, List<string>>();
                    }
                    if (!SchemaDic[business.Id].ContainsKey(business.SchemaId)) 
                    {
                        SchemaDic[business.Id][business.SchemaId] = new List<string>();
                    }
                    SchemaDic[business.Id][business.SchemaId].Add(business.Id);
                }

                lock (OwnerDic)
                {
                    if (!string.IsNullOrEmpty(business.OwnerId))
                    {
                        if (!OwnerDic.ContainsKey(business.Id))
                        {
                            OwnerDic[business.Id] = new Dictionary<string, List<string>>();
                        }
                        if (!OwnerDic[business.Id].ContainsKey(business.OwnerId))
                        {
                            OwnerDic[business.Id][business.OwnerId] = new List<string>();
                        }
                        OwnerDic[business.Id][business.OwnerId].Add(business.Id);
                    }
                }


                lock (SourceDic)
                {
                    if (!string.IsNullOrEmpty(business.SourceId))
                    {
                        if (!SourceDic.ContainsKey(business.Id))
                        {
                            SourceDic[business.Id] = new Dictionary<string, List<string>>();
                        }
                        if (!SourceDic[business.Id].ContainsKey(business.SourceId))
                        {
                            SourceDic[business.Id][business.SourceId] = new List<string>();
                        }
                        SourceDic[business.Id][business.SourceId].Add(business.Id);
                    }
                }


                lock (TargetDic)
                {
                    if (!string.IsNullOrEmpty(business.TargetId))
                    {
                        if (!TargetDic.ContainsKey(business.Id))
                        {
                            TargetDic[business.Id] = new Dictionary<string, List<string>>();
                        }
                        if (!TargetDic[business.Id].ContainsKey(business.TargetId))
                        {
                            TargetDic[business.Id][business.TargetId] = new List<string>();
                        }
                        TargetDic[business.Id][business.TargetId].Add(business.Id);
                    }
                }

                // Data models are indexed under their parent business's Id, so one business entry
                // mixes the business Id with its data models' Ids; each index is locked separately
                // per item, so other workers can update other indexes between these four steps.
                foreach (var item in business.DataModels.Values)
                {

                    lock (SchemaDic)
                    {
                        if (!SchemaDic.ContainsKey(business.Id))
                        {
                            SchemaDic[business.Id] = new Dictionary<string, List<string>>();
                        }
                        if (!SchemaDic[business.Id].ContainsKey(item.SchemaId))
                        {
                            SchemaDic[business.Id][item.SchemaId] = new List<string>();
                        }
                        SchemaDic[business.Id][item.SchemaId].Add(item.Id);
                    }

                    lock (OwnerDic)
                    {
                        if (!string.IsNullOrEmpty(item.OwnerId))
                        {
                            if (!OwnerDic.ContainsKey(business.Id))
                            {
                                OwnerDic[business.Id] = new Dictionary<string, List<string>>();
                            }
                            if (!OwnerDic[business.Id].ContainsKey(item.OwnerId))
                            {
                                OwnerDic[business.Id][item.OwnerId] = new List<string>();
                            }
                            OwnerDic[business.Id][item.OwnerId].Add(item.Id);
                        }
                    }


                  

                    lock (SourceDic)
                    {
                        if (!string.IsNullOrEmpty(item.SourceId))
                        {
                            if (!SourceDic.ContainsKey(business.Id))
                            {
                                SourceDic[business.Id] = new Dictionary<string, List<string>>();
                            }
                            if (!SourceDic[business.Id].ContainsKey(item.SourceId))
                            {
                                SourceDic[business.Id][item.SourceId] = new List<string>();
                            }
                            SourceDic[business.Id][item.SourceId].Add(item.Id);
                        }
                    }


                    lock (TargetDic)
                    {
                        if (!string.IsNullOrEmpty(item.TargetId))
                        {
                            if (!TargetDic.ContainsKey(business.Id))
                            {
                                TargetDic[business.Id] = new Dictionary<string, List<string>>();
                            }
                            if (!TargetDic[business.Id].ContainsKey(item.TargetId))
                            {
                                TargetDic[business.Id][item.TargetId] = new List<string>();
                            }
                            TargetDic[business.Id][item.TargetId].Add(item.Id);
                        }
                    }


                }


                    // Relations go into their own two indexes, keyed by each relation's SourceId
                    // and TargetId; there is no empty check here, so both must be usable as
                    // dictionary keys.
                    foreach (var item in business.Relations.Values)
                {


                    lock (RelationSourceDic)
                    {
                        if (!RelationSourceDic.ContainsKey(business.Id))
                        {
                            RelationSourceDic[business.Id] = new Dictionary<string, List<string>>();
                        }
                        if (!RelationSourceDic[business.Id].ContainsKey(item.SourceId))
                        {
                            RelationSourceDic[business.Id][item.SourceId] = new List<string>();
                        }
                        RelationSourceDic[business.Id][item.SourceId].Add(item.Id);
                    }

                    lock (RelationTargetDic)
                    {
                        if (!RelationTargetDic.ContainsKey(business.Id))
                        {
                            RelationTargetDic[business.Id] = new Dictionary<string, List<string>>();
                        }
                        if (!RelationTargetDic[business.Id].ContainsKey(item.TargetId))
                        {
                            RelationTargetDic[business.Id][item.TargetId] = new List<string>();
                        }
                        RelationTargetDic[business.Id][item.TargetId].Add(item.Id);
                    }
                }
            });
        }

        /// <summary>
        /// Removal works per business: dropping the outer key discards every inner list built for
        /// that business, its data models and its relations at once. A business Id that is not
        /// present is ignored, since Dictionary.Remove just returns false.
        /// </summary>
        public void RemoveProjectCache(List<BusinessModel> businessModels)
        {

            Parallel.ForEach(businessModels, business =>
            {
                lock (SchemaDic)
                {
                    SchemaDic.Remove(business.Id);
                }

                lock (OwnerDic)
                {
                    OwnerDic.Remove(business.Id);
                }


                lock (SourceDic)
                {
                    SourceDic.Remove(business.Id);
                }


                lock (TargetDic)
                {
                    TargetDic.Remove(business.Id);
                }

                lock (RelationSourceDic)
                {
                    RelationSourceDic.Remove(business.Id);
                }

                lock (RelationTargetDic)
                {
                    RelationTargetDic.Remove(business.Id);
                }
            });
        }

        /// <summary>
        /// Outer key is a business Id; inner key is the related schema, owner, source or target Id;
        /// the list holds Ids of the business or its data models that carry it.
        /// </summary>
        public Dictionary<string, Dictionary<string,List< string>>> SchemaDic { get; set; }
        public Dictionary<string, Dictionary<string, List<string>>> OwnerDic { get; set; }
        public Dictionary<string, Dictionary<string, List<string>>> SourceDic { get; set; }
        public Dictionary<string, Dictionary<string, List<string>>> TargetDic { get; set; }
        /// <summary>
        /// Relation indexes follow the same layout but list relation Ids, keyed by each relation's
        /// source and target.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> RelationSourceDic { get; set; }
        public Dictionary<string, Dictionary<string, List<string>>> RelationTargetDic { get; set; }

        /// <summary>
        /// Empties each index in place rather than replacing it, so references obtained through the
        /// properties see the empty maps; it takes none of the locks used by the load and remove
        /// methods.
        /// </summary>
        public void Clear()
        {
            SchemaDic.Clear();
            OwnerDic.Clear();
            SourceDic.Clear();
            TargetDic.Clear();
            RelationSourceDic.Clear();
            RelationTargetDic.Clear();
        }
    }
}
