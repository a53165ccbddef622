/*
 * Tree node holding a string entity, a validity flag and a check flag, plus a lazily created list
 * of child nodes of the same type.
 */
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.CommonClass
{
    [Serializable]
    public class NestedStructureEntity
    {
        private List<NestedStructureEntity> subEntities;
        public string Entity { get; set; }

        public bool IsValid { get; set; }
        public bool Checked { get; set; }
        public List<NestedStructureEntity> SubEntities
        {
            get
            {
                if (subEntities == null)
                {
                    subEntities = new List<NestedStructureEntity>();
                }
                return subEntities;
            }
            set { subEntities = value; }
        }
        /// <summary>
        /// New nodes start valid, and Checked stays false.
        /// </summary>
        public NestedStructureEntity()
        {
            IsValid = true;
        }
    }
}
