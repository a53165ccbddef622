/*
 * Conditional activity node whose content is a chain of clause regions grouped into clauses.
 * CreateClause and CreateElseClause make and add the regions through CreateClauseRegion, then hand
 * the clause to AddClause, which keeps at most one else clause and places it last. Business
 * updates of type ACT_Clause or ACT_ElseClause reach the same methods through UpdateClause.
 * Changes to the clause list go through Diagram.UpdateValue on the "Clauses" property instead of
 * mutating m_clauses directly. Reading and writing persist the three region names and a "clauses"
 * entity with one "clause" child per clause.
 */
using MelveRel.DiagramMap.GarleRen.Common;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class ConditionalNode : RegionizedRectangle
    {
        #region field
        /// <summary>
        /// Replaced wholesale by the Clauses setter; AddClause and RemoveClause build a new list
        /// and pass it through Diagram.UpdateValue.
        /// </summary>
        private List<Clause> m_clauses = new List<Clause>();
        #endregion

        #region prop
        #region override prop
        protected override string RegionTypeId
        {
            get
            {
                return "2300";
            }
        }

        protected override bool ShowBorderOfFirstRegion { get; } = false;
        #endregion


        /// <summary>
        /// Names given to new regions by GetRegionName; all three are read and written with the
        /// node.
        /// </summary>
        public string BodyRegionName { get; set; } = "body";

        public string ElseRegionName { get; set; } = "else";

        public string TestRegionName { get; set; } = "test";

        public Clause[] Clauses
        {
            get
            {
                return m_clauses.ToArray();
            }
            set
            {
                // A null or empty value leaves the node with no clauses.
                m_clauses.Clear();

                if (value != null && value.Length > 0)
                {
                    m_clauses.AddRange(value);
                }
            }
        }

        /// <summary>
        /// Gets the number of clauses
        /// </summary>
        public virtual int CountClauses
        {
            get
            {
                return m_clauses.Count;
            }
        }

        public virtual Clause ElseClause
        {
            get
            {
                // Relies on the else clause being last, the position AddClause puts it in.
                return HasElseClause ? (m_clauses.Last()) : null;
            }
        }

        public virtual bool HasElseClause
        {
            get
            {
                return (m_clauses.Count > 0) && (m_clauses.Last().IsElseClause);
            }
        }
        #endregion

        #region override
        public override Region CreateRegion(string businessId = null, string id = null, string name = null, string text = null)
        {
            // Returns null, so generic region creation yields nothing here; clause regions are
            // made by CreateClauseRegion through CreatePureRegion.
            return null;
        }

        protected override void BuildChain(Region region)
        {
            // Null regions, regions already in the chain and regions that are not a ClauseRegion
            // are ignored.
            if ((region == null) || ContainsRegion(region) || !(region is ClauseRegion))
                return;

            var lastRegion = LastRegion;
            if (lastRegion != null)
            {
                // When the last region is not an else, the new region becomes the last one; when
                // it is an else, the new region goes in just before it, so the else stays last
                // (and the new region becomes the first one if the else was the first).
                if (ClauseRegionType.Else != (lastRegion as ClauseRegion).RegionType)
                {
                    Diagram.UpdateValue(this, "LastRegionID", region.ID);
                    lastRegion.InsertNext(region);
                }
                else
                {
                    if (FirstRegion == lastRegion)
                        Diagram.UpdateValue(this, "FirstRegionID", region.ID);
                    lastRegion.InsertPrev(region);
                }
            }
            else
                Diagram.UpdateValue(this, "LastRegionID", region.ID);

            // In an empty chain the new region has already been made last above, and here it also
            // becomes the first region.
            if (FirstRegion == null)
                Diagram.UpdateValue(this, "FirstRegionID", region.ID);

            // Indices and compress flags are recomputed after every insertion, because the new
            // region may land in the middle of the chain, in front of the else.
            UpdateRegionIndex();
            SetCompressibilityOfRegions();
        }
        #endregion

        protected override void SetCompressibility(Region region)
        {
            if (region is ClauseRegion cr)
            {
                // Test regions cannot compress their top, while body and else regions can; no
                // clause region compresses its bottom.
                region.CompressTop = !(ClauseRegionType.Test == cr.RegionType);
                region.CompressBottom = false;
            }
        }

        #region update
        protected override void UpdatePropertyValue(IDiagram diagram, ITextMeta[] texts, BusinessUpdateContent updateContent)
        {
            // Only the two clause update types are handled here; every other type goes to the base
            // class.
            var opType = (ActivityUpdateType)updateContent.UpdateType;
            if ((ActivityUpdateType.ACT_Clause == opType) || (ActivityUpdateType.ACT_ElseClause == opType))
                UpdateClause(updateContent, opType);
            else
                base.UpdatePropertyValue(diagram, texts, updateContent);
        }

        protected virtual void UpdateClause(BusinessUpdateContent updateContent, ActivityUpdateType updateType)
        {
            var listItems = updateContent.Items;
            // Only the first item is examined; an update with no items or with an empty business
            // id does nothing.
            PropertyItem pi = listItems?.FirstOrDefault();
            if (pi != null && !string.IsNullOrEmpty(pi.BusinessID))
            {
                // Operations other than Insert and Remove are ignored. An insert creates fresh
                // regions with default ids, names and text.
                if (pi.OperType == OperType.Insert)
                {
                    if (updateType == ActivityUpdateType.ACT_Clause)
                        CreateClause(pi.BusinessID, null, null, null, null, null, null);
                    else if (updateType == ActivityUpdateType.ACT_ElseClause)
                        CreateElseClause(pi.BusinessID, null, null, null);
                }
                else if (pi.OperType == OperType.Remove)
                    RemoveClause(pi.BusinessID);
            }
        }

        private void RemoveClause(string businessId)
        {
            // Only the first clause with a matching business id is removed.
            var clause = m_clauses.FirstOrDefault(c => c.BusinessId == businessId);
            if (clause != null)
            {
                if(clause != null && m_clauses.Contains(clause))
                {
                    // The clause's regions are captured first, the clause list is then updated,
                    // and finally those regions are removed from the node's chain.
                    var removeRegions = clause.ClauseRegions;
                    var clauses = m_clauses.ToList();
                    clauses.Remove(clause);
                
                    Diagram.UpdateValue(this, "Clauses", clauses.ToArray());
                    RemoveContinuousRegions(removeRegions);
                }
            }
        } 
        #endregion

        #region operation
        /// <summary>
        /// Creates a clause made of a test region and a body region and adds it
        /// </summary>
        /// <param name="businessId"></param>
        /// <param name="testId"></param>
        /// <param name="testName"></param>
        /// <param name="testText"></param>
        /// <param name="bodyId"></param>
        /// <param name="bodyName"></param>
        /// <param name="bodyText"></param>
        /// <returns></returns>
        public virtual Clause CreateClause(string businessId, string testId = null, string testName = null, string testText = null, string bodyId = null, string bodyName = null, string bodyText = null)
        {
            Clause result = null;

            // Both regions are created and added to the node before the clause exists; the
            // business id goes only on the clause, not on these regions.
            ClauseRegion trueReg = CreateClauseRegion(ClauseRegionType.Test, null, testId, testName, testText);
            ClauseRegion falseReg = CreateClauseRegion(ClauseRegionType.Body, null, bodyId, bodyName, bodyText);

            if (trueReg != null && falseReg != null)
            {
                result = new Clause(trueReg, falseReg);
                result.BusinessId = businessId;

                AddClause(result);
            }

            return result;
        }

        protected virtual void AddClause(Clause clause)
        {
            // A null clause or a second else clause is dropped without error.
            if (clause == null || HasElseClause && clause.IsElseClause)
                return;

            var list = m_clauses.ToList();
            // A new clause goes just before an existing else clause. Example: [A, Else] plus B
            // gives [A, B, Else], while [A] plus B gives [A, B].
            if (HasElseClause)
                list.Insert(list.Count - 1, clause);
            else
                list.Add(clause);

            Diagram.UpdateValue(this, "Clauses", list.ToArray());
        }

        public virtual Clause CreateElseClause(string businessId, string id = null, string name = null, string text = null)
        {
            Clause result = null;
            // Returns null without creating anything when an else clause already exists. Unlike in
            // CreateClause, the business id is given to the else region as well as to the clause.
            if (!HasElseClause)
            {
                ClauseRegion elseReg = CreateClauseRegion(ClauseRegionType.Else, businessId, id, name, text);
                if (elseReg != null)
                {
                    result = new Clause(elseReg);
                    result.BusinessId = businessId;

                    AddClause(result);
                }
            }
            return result;
        }

        protected virtual ClauseRegion CreateClauseRegion(ClauseRegionType regionType, string businessId = null, string id = null, string name = null, string text = null)
        {
            // When CreatePureRegion returns something other than a ClauseRegion, nothing is added
            // and the caller gets null.
            var region = CreatePureRegion(businessId, true, id, name, text);
            ClauseRegion cr = region as ClauseRegion;
            if (cr != null)
            {
                var regionName = GetRegionName(regionType);
                // Type and name are set in a single UpdateValue call, and only when GetRegionName
                // knows the type, so a None region keeps its default type and name.
                if (regionName != null)
                    Diagram.UpdateValue(cr, new string[] { "RegionType", "RegionName" }, new object[] { regionType, regionName });

                AddRegion(cr);
            }
            return cr;
        } 

        private string GetRegionName(ClauseRegionType type)
        {
            string regionName;
            // Any type without a case, such as None, maps to null.
            switch (type)
            {
                case ClauseRegionType.Test:
                    regionName = TestRegionName;
                    break;
                case ClauseRegionType.Body:
                    regionName = BodyRegionName;
                    break;
                case ClauseRegionType.Else:
                    regionName = ElseRegionName;
                    break;
                default:
                    regionName = null;
                    break;
            }
            return regionName;
        } 
        #endregion

        #region read write
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Base data is read first, then the three region names, then the clauses.
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("testRegionName", ed => { TestRegionName = ed.Value; }, !isTemplate);
            entities.ReadValueFrom("bodyRegionName", ed => { BodyRegionName = ed.Value; }, !isTemplate);
            entities.ReadValueFrom("elseRegionName", ed => { ElseRegionName = ed.Value; }, !isTemplate);
            ReadClauses(entities, isTemplate);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Write("testRegionName", TestRegionName, false);
            entities.Write("bodyRegionName", BodyRegionName, false);
            entities.Write("elseRegionName", ElseRegionName, false);
            WriteClauses(entities, isTemplate);
        }

        protected virtual void ReadClauses(EntityDefinition.Collection entities, bool isTemplate)
        {
            // When there is no "clauses" entity, no clauses are added.
            EntityDefinition clausesEntity = entities.ReadEntity("clauses");
            if (clausesEntity != null)
            {
                foreach (var clauseEntity in clausesEntity.Entities)
                {
                    // Only child entities named "clause" are read, matching the name WriteClauses
                    // writes every child under.
                    if (clauseEntity.Name == "clause")
                    {
                        // Each clause is added in document order through AddClause, so it reaches
                        // m_clauses through Diagram.UpdateValue like an interactively created one.
                        Clause clause = Clause.Read(clauseEntity, isTemplate);
                        if (clause != null)
                            AddClause(clause);
                    }
                }
            }
        }

        protected virtual void WriteClauses(EntityDefinition.Collection entities, bool isTemplate)
        {
            // With no clauses, no "clauses" entity is written at all, and ReadClauses then adds
            // none.
            if (m_clauses.Count > 0)
            {
                var clausesEntity = entities.Write("clauses");
                foreach (var cl in m_clauses)
                {
                    var clauseEntity = clausesEntity.Write("clause");
                    cl.Write(clauseEntity, isTemplate);
                }
            }
        }
        #endregion
    }
}
