/*
 * Contract for opening a comparison of a model's baseline and current elements, and finding one by
 * id.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Interface.Compare
{
    public interface ICompareOperate
    {
        void OpenForm(DataItem model, List<ElementItem> baseItems, List<ElementItem> currentItems);
        void FindForm(string id);
    }
}
