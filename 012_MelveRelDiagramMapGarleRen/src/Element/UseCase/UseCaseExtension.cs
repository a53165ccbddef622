/*
 * Handles the use case's custom property updates and persistence. Extension-point updates with
 * items go to UpdateExtendPointWhenHaveDgm, which adds, edits or removes extension texts matched
 * by business ID. Link-signal updates set ExistLinkSignal and reset text borders. Any other update
 * goes to the base. ExistLinkSignal is saved and loaded as the existLinkSignal entity.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.UseCase;

public partial class UseCase
{
    protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
    {
        // An extension-point update with no items falls through to the base handler.
        if (content.UpdateType == (int)CustomUpdateType.ExtendPoint && content.Items.Count > 0)
        {
            UpdateExtendPointWhenHaveDgm(dgm, content.Items);
        }
        else if (content.UpdateType == (int)CustomUpdateType.ExtendPointAndTextMetaDrawing)
        {
            // The signal is on only when there is exactly one item and its text is "1"; any other
            // item count turns it off.
            var exlink = content.Items.Count == 1 ? content.Items        [0].Text == "1"
            : false;
            dgm.UpdateValue(this, nameof(ExistLinkSignal), exlink, false);
            // Text borders are reset because the signal height shifts where the main text sits.
            ResetAllTextMetasBorderPoints(dgm, true);
        }
        else
        {
            base.UpdatePropertyValue(dgm, textMetas, content);
        }
    }

    private void UpdateExtendPointWhenHaveDgm(IDiagram dgm, List<PropertyItem> items)
    {
        var metas = GetAllTextMeta();
        // Newly created texts get indexes that continue from the highest existing one.
        int index = metas.Max(s => s.Index);
        foreach (var item in items)
        {
            ITextMeta? exmeta = null;
            // An item without a business ID never matches, so Add or Edit always creates a new
            // text for it.
            if (!string.IsNullOrEmpty(item.BusinessID))
            {
                exmeta = metas.FirstOrDefault(s => s.BusinessID == item.BusinessID);
            }

            // Add and Edit behave alike: create the text if no match is found, otherwise update
            // the matched text's name and text.
            if (item.OperType == OperType.Add || item.OperType == OperType.Edit)
            {
                if (exmeta is null)
                {
                    index++;
                    Dictionary<string, object> dic = new Dictionary<string, object>
                {
                    { nameof(Index), index }
                };
                    exmeta = CreateTextElement(item.BusinessID, item.Name, item.Text, TextMetaType.Extend, item.IsFormatDescrible, true, dic);
                }
                else
                {
                    dgm.SetElementText(exmeta, item.Name, item.Text);
                }
                // After each added or edited item, the height is refit and the diagram is redrawn.
                SetOptimalSize(SetSizeType.Height);
                dgm.Invalidate();
            }
            else
            {
                // Any other operation removes the matched text; an unmatched item is ignored.
                if (exmeta is not null)
                {
                    dgm.RemoveElement(exmeta);
                }
            }
        }
    }

    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        // Stored as "True" or "False", which bool.TryParse in ReadValueFrom accepts.
        entities.Add(new EntityDefinition("existLinkSignal", ExistLinkSignal.ToString()));
    }

    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        entities.ReadValueFrom("existLinkSignal", ed =>
            {
                // A value that does not parse leaves ExistLinkSignal unchanged.
                if (bool.TryParse(ed.Value, out var exist))
                {
                    ExistLinkSignal = exist;
                }
            }, !isTemplate);
    }
}
