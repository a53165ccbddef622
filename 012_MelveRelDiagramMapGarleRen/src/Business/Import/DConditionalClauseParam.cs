/*
 * Adds a clause or an else clause to the conditional node found by AttachID. It sets business IDs
 * on the clause's first one or two regions, then applies any nonzero imported heights before
 * asking the node to recompute its height and regions. Returns null when the node, the clause or
 * its regions are missing.
 */
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DConditionalClauseParam : BaseShapeParam<Clause>
{
    public bool IsElseClause { get; set; }

    public string ID1 { get; set; } = string.Empty;

    public string ID2 { get; set; } = string.Empty;

    public string BusinessID1 { get; set; } = string.Empty;

    public string BusinessID2 { get; set; } = string.Empty;

    public int ClauseHeight1 { get; set; }

    public int ClauseHeight2 { get; set; }

    protected override Clause CreateShape(IDiagram dgm)
    {
        if (!(dgm.GetElement(this.AttachID) is ConditionalNode element))
            return null;
        // A normal clause is built from ID1 and ID2, while an else clause uses the inherited ID,
        // Name and Text.
        Clause clause = !this.IsElseClause
            ? element.CreateClause(this.BusinessID, this.ID1, null, null, this.ID2, null, null)
            : element.CreateElseClause(this.BusinessID, this.ID, this.Name, this.Text);
        if (clause == null)
            return null;
        ClauseRegion[] clauseRegions = clause.ClauseRegions;
        if (ExtendClass.IsEmpty<ClauseRegion>(clauseRegions))
            return null;
        if (clauseRegions.Length != 0)
        {
            clauseRegions[0].BusinessID = this.BusinessID1;
            // BusinessID2 is applied only when a second region exists.
            if (clauseRegions.Length > 1)
                clauseRegions[1].BusinessID = this.BusinessID2;
        }

        if (this.IsElseClause)
        {
            // A height of 0 means the region keeps its default height, and the node is not relaid
            // out.
            if (this.ClauseHeight1 != 0)
            {
                this.UpdateBorderPoints(clauseRegions[0], this.ClauseHeight1, false);
                element.UpdateHeightAndRegions();
            }
        }
        else
        {
            // flag records whether either region was resized, so the node recomputes its height
            // and regions once rather than once per region.
            bool flag = false;
            if (this.ClauseHeight1 != 0)
            {
                this.UpdateBorderPoints(clauseRegions[0], this.ClauseHeight1, false);
                flag = true;
            }

            if (this.ClauseHeight2 != 0)
            {
                this.UpdateBorderPoints(clauseRegions[1], this.ClauseHeight2, false);
                flag = true;
            }

            if (flag)
                element.UpdateHeightAndRegions();
        }

        return clause;
    }
}
