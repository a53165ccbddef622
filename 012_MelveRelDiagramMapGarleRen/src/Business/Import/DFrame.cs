/*
 * Imports a sequence-diagram fragment. It creates the fragment with its FragmentType while the
 * diagram holds the "importFrame" key, binds the lifelines listed in LifelineIds, and then clears
 * the key.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import;

public class DFrame : BaseShapeParam<Fragment>
{
    public FragmentType FragmentType { get; set; } = FragmentType.Alternatives;

    public string[] LifelineIds { get; set; } = System.Array.Empty<string>();

    public override Fragment CreateElement(IDiagram dgm)
    {
        dgm.AddKeyValue("importFrame", 1);
        Fragment element = base.CreateElement(dgm);
        if (element != null && ExtendClass.IsNotEmpty<string>(LifelineIds))
        {
            List<Lifeline> lifelineList = new List<Lifeline>();
            // IDs that don't resolve to a Lifeline are skipped without error, so the bound list
            // can be shorter than LifelineIds.
            foreach (string lifelineId in LifelineIds)
            {
                Lifeline lifeline = dgm.GetElement(lifelineId) as Lifeline;
                if (lifeline != null)
                {
                    lifelineList.Add(lifeline);
                }
            }
            BindLifelines(lifelineList.ToArray(), element);
        }
        dgm.DeleteKeyValue("importFrame");
        return element;
    }

    protected virtual void BindLifelines(Lifeline[] lifelines, Fragment element)
    {
        // AutoExtendWidthOnBindingLifeline is turned off while the LifelineIds value is written
        // and is set back to true afterwards.
        element.AutoExtendWidthOnBindingLifeline = false;
        element.Diagram.UpdateValue(element, "LifelineIds",
            lifelines.Select(s => s.ID)
                .ToList<string>(), false);
        element.AutoExtendWidthOnBindingLifeline = true;
    }

    protected override void AddElementProperty(Dictionary<string, object> dics)
    {
        // Adds FragmentType to the property dictionary supplied by the base class; Dictionary.Add
        // throws if that key is already present.
        dics.Add("FragmentType", FragmentType);
    }
}
